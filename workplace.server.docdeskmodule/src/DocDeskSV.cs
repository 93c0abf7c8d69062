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
		// No direction (all links) and both directions, as the NorneniaWCF service asks for them (own numbers).
		[EnumMember]
		None = -1,
		[EnumMember]
		Star = 2,
		// Links of every direction, i.e. no direction filter (the Unify service's name).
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
