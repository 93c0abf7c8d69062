/*
 * Shared constants and enumerations: a database version string, and enums for what to retrieve,
 * document visibility and check-out state, the remoting channel kind, and categories of
 * pre-deployment, post-deployment and database scripts.
 */
namespace wpcommon
{
	/// <summary>
    /// Db version
    /// </summary>
    public static class DBVersion
    {
        public const string Version = "2019.3.0.002";
    }

	public enum RetrieveType
	{
		Content,
		Annotation,
		ColdForm
	}

	public enum DocAccess
	{
		privateAccess,
		publicAccess,
	}

	public enum DocumentStatus
	{
		Unknown,
		CheckedOut,
		CheckedIn,
    }

	/// <summary>
	/// The values are 1, 2 and 4, separate bits that fit in the byte base type.
	/// </summary>
	public enum ChannelType : byte
	{
		Tcp = 1,
		Ipc = 2,
		Http = 4,
	}

    /// <summary>
    /// Most kinds have a paired "DifferentSchema" value numbered one higher, e.g. Mail 5 and
    /// MailDifferentSchema 6.
    /// </summary>
    public enum PostDeploymentScriptType
    {
        NotSet = 0,
        Common = 1,
        CommonDifferentSchema = 2,
        Rule = 3,
        RuleDifferentSchema = 4,
        Mail = 5,
        MailDifferentSchema = 6,
        GSR = 7,
        GSRDifferentSchema = 8,
        Rollback = 9,
        Tenant = 10,
        TenantDifferentSchema = 11,
        Archive = 12
    }

    public enum PreDeploymentScriptType
    {
        NotSet = 0,
        Common = 1,
        Rule = 2,
        Mail = 3,
        SharedObjects = 4,
        DataIntegrityGSR = 5,
        Incremental = 6
    }

    public enum DBScriptType
    {
        NotSet = 0,
        Incremental = 1,
        Rewritable = 2,
        Notification = 3
    }
}
