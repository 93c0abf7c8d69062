namespace Resources.Common
{
    /// <summary>
    /// Shared texts of the access control rights (English).
    /// </summary>
    public static partial class Resources
    {
        /// <summary>Parameter name used when a right is outside the known set.</summary>
        public static string ArgRightMustBeOfSet => "right";

        /// <summary>Right name of the single right of action menus.</summary>
        public static string Use => "Use";
    }
}
