/*
 * Remotable object whose only member is a private helper that returns the group module manager
 * from the shared server Manager singleton.
 */
using workplace.groupmodule.server;

namespace workplace.server
{
	public class ConfigurationServices : System.MarshalByRefObject
	{
		/// <summary>
        /// Constructs a ConfigurationServics
		/// </summary>
		public ConfigurationServices()
		{
		}


		private workplace.groupmodule.server.Manager groupmoduleserver()
		{
			return Manager.instance().groupmoduleserver();
		}
	}
}
