namespace Nornenia.Language
{
    /// <summary>
    /// Texts of the WCF service's access checks (job manager and AD synchronisation operations).
    /// </summary>
    public static partial class NorneniaLang
    {
        public static string GeneralAdminRightsRequired => "Sie sind nicht berechtigt. Nur Administratoren dürfen diese Aktion ausführen.";

        public static string ManageTenantAccessDenied => "Sie sind nicht berechtigt, die Daten dieses Mandanten zu verwalten.";
    }
}
