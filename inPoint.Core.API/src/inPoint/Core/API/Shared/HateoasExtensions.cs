namespace inPoint.Core.API.Shared
{
    public static partial class HateoasExtensions
    {
        /// <summary>Extension form of <see cref="Hateoas.HasHateoasSuffix(string)"/> for Accept header values.</summary>
        public static bool HasHateoasSuffix(this string accept) => Hateoas.HasHateoasSuffix(accept);
    }
}
