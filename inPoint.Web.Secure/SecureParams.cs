namespace inPoint.Web.Secure
{
    /// <summary>
    /// What a secure URL grants: the user, the item, an impersonation and the client address, and
    /// when it was made (UTC ticks), so that a reader can let it expire.
    /// </summary>
    public class SecureParams
    {
        public long SinceTicks { get; set; }
        public string User { get; set; }
        public string ItemUri { get; set; }
        public string Impersonate { get; set; }
        public string IP { get; set; }
    }
}
