namespace inPoint.Common
{
    /// <summary>Separators of HTTP addresses, used when item links are stored as text.</summary>
    public static partial class Http
    {
        /// <summary>The path separator of an HTTP address.</summary>
        public const string SEPARATOR = "/";
    }
}
