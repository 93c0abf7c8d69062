using System.Runtime.Serialization;

namespace workplace.server.docdeskmodule
{

	/// <summary>
	/// 共享方向
	/// </summary>
	[DataContract]
	public enum ShareDirection
	{
		/// <summary>
		/// 共享至目标，源目录上做Sharedto操作
		/// </summary>
		[EnumMember]
		SharedFrom = 0,
		/// <summary>
		/// 从源共享，目标目录上做SharedFrom操作
		/// </summary>
		[EnumMember]
		SharedTo =1,
		// Appended for the callers in part 022 (NorneniaWCF): no direction (all links) and both directions (own numbers).
		[EnumMember]
		None = -1,
		[EnumMember]
		Star = 2,
		// Appended for the callers in part 014 (UnifyWcf.31.cs, helper unify4): links of every direction, i.e. no direction filter.
		[EnumMember]
		All = None
	}


	/// <summary>
	/// Outcome of a table creation; AlreadyExists is reported apart from Failed.
	/// </summary>
	[DataContract]
	public enum TableDDLResult
	{
		[EnumMember]
		Succeed = 0,
		[EnumMember]
		Failed = 1,
		[EnumMember]
		AlreadyExists = 2
	}
}
