/*
 * Plain holder for one status entry: category, server, message text, error flag and stage.
 */
using System;

namespace workplace.server.usermodule
{
	[Serializable]
	public class StatusRow
	{
		public workplace.server.usermodule.SyncCategory category;

		public string server;

		public string message;

		public bool error;

		public int stage;

		public StatusRow()
		{
		}
	}
}
