namespace inPoint.Core.SDK.Common.Model
{
    /// <summary>Request headers the API reads besides the standard ones.</summary>
    public static partial class RequestContext
    {
        /// <summary>Header naming the user to act for (see inPoint.Core.Shared.ImpersonationIdentity).</summary>
        public const string ImpersonateHeaderName = inPoint.Core.Shared.ImpersonationIdentity.ImpersonationHeader;
    }
}
