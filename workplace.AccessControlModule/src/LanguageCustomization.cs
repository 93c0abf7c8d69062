namespace workplace.AccessControlModule
{
    /// <summary>Texts the module raises to users, by key.</summary>
    internal enum Lexema
    {
        customActionInvalidTenantId
    }

    /// <summary>
    /// The user texts of the module. The localized resource file is not part of the project, so the
    /// English text is returned.
    /// </summary>
    internal static class LanguageCustomization
    {
        public static string GetLexemaFromResx(Lexema lexema)
        {
            switch (lexema)
            {
                case Lexema.customActionInvalidTenantId:
                    return "Custom actions cannot be reset for tenant id 0.";
                default:
                    return lexema.ToString();
            }
        }
    }
}
