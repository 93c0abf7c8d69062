// Stands in for the .NET Framework assembly System.DirectoryServices.AccountManagement that Mono lacks.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>A directory operation failed (server not reached, bind refused, search failed).</summary>
    public class PrincipalOperationException : Exception
    {
        public PrincipalOperationException(string message) : base(message) { }

        public PrincipalOperationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
