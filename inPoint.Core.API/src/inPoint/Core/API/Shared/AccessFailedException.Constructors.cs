namespace inPoint.Core.API.Shared
{
    public partial class AccessFailedException
    {
        /// <summary>The operation on <paramref name="path"/> is refused; the message says why.</summary>
        public AccessFailedException(string path, string message)
            : base(path, ErrorType.AccessFailed, details => details, message)
        {
        }
    }
}
