using System;

namespace wpcommon
{
	/// <summary>
	/// Summary description for Draft.
	/// </summary>
	[Serializable]
	public struct Draft {
		public string name;
		public int contentcount;
		public string eid;
		public bool checkedout;
		public string checkoutuserid;
		public string checkoutmachine;
	}
}
