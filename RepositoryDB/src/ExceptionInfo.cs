/*
 * Writes messages to one shared log4net logger, either through static methods given a type or
 * through an instance that stores a type and forwards to them. Plain messages log at Debug, and
 * those with an exception log at Warn.
 */
using System;
using System.Reflection;
using log4net;

namespace RepositoryDB
{
	public class ExceptionInfo
	{
		private Type type;

		public ExceptionInfo(Type type)
		{
			this.type = type;
		}

		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public static void ErrorMessage(Type type, string message)
		{
			log.Debug(type.ToString() + "." + message);
		}

		public static void ErrorMessage(Type type, string message, Exception ex)
		{
			// A null type is written as "null".
			log.WarnFormat("{0}: {1}\n{2}\n{3}", type == null ? "null" : type.ToString(), message, ex.Message, ex.Source);
		}

		public void ErrorMessage(string message)
		{
			ErrorMessage(type, message);
		}

		public void ErrorMessage(string message, Exception ex)
		{
			ErrorMessage(type, message, ex);
		}
	}
}
