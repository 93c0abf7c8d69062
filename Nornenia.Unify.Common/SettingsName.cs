namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Names of the settings stored in IP_SETTINGS (column NAME holds the member's name): the
    /// document visibility of the publish mode, and the fulltext server's user and password.
    /// </summary>
    public enum SettingsName
    {
        PublishModeDocumentVisible,
        FullTextUser,
        FullTextPassword
    }
}
