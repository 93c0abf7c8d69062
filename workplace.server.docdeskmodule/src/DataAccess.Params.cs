namespace workplace.server.docdeskmodule
{
    public partial class DataAccess
    {
        /// <summary>Parameter of the pool procedure (P_ESD_GET_POOLS / GET_POOLS): the user whose pools are read.</summary>
        private const string cs_userID = "p_user_id";

        /// <summary>Parameter of the pool query by ACL instance (TBLPOOLS.ACL_INSTANCE_ID).</summary>
        private const string s_acl_id = "acl_id";
    }
}
