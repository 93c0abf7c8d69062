namespace HierarchyModule
{
    /// <summary>
    /// Names of the tenant's standard hierarchies that the WCF service maps to site types
    /// (NorneniaWCF static constructor: Login, Root and Admin sites; "Portal" is spelled out there).
    /// </summary>
    public static partial class Constants
    {
        public const string LOGIN_NAME = "Login";
        public const string ROOT_NAME = "Root";
        public const string ADMIN_NAME = "Admin";
    }
}
