namespace Resources.CommonLib
{
    /// <summary>
    /// Texts about folder rights (English).
    /// </summary>
    public static partial class Folder
    {
        /// <summary>Format with the rejected value as {0}.</summary>
        public static string ThisArgumentWasNotInIsValid => "The value '{0}' is not one of the valid rights.";
    }
}
