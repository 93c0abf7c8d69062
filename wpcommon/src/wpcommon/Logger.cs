using log4net;

namespace wpcommon
{
	/// <summary>
	/// This class uses log4net as a primary logging mechanism. All log statements to be written
	/// to the wpcommon.log log file. 
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// All wpcommon code shares this one logger, so its output lands under the "wpcommon"
		/// logger name.
		/// </summary>
		private static readonly ILog log = log4net.LogManager.GetLogger("wpcommon");

		public static ILog Log
		{
			get { return Logger.log; }
		}
	}
}
