namespace inPoint.Core.API.Shared
{
    public static partial class ArrayExtensions
    {
        /// <summary>True for a null or empty array.</summary>
        public static bool IsNullOrEmpty<T>(this T[] array) => array == null || array.Length == 0;
    }
}
