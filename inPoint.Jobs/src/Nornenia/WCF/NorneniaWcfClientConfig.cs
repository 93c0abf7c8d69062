namespace Nornenia.WCF
{
    /// <summary>
    /// Names under which the web.config of the inPoint services lists the NorneniaWCF client endpoint
    /// (CreateFromTemplateWorker.InitializeNorneniaWCF reads them: //ClientAlias[@Alias] and //Endpoint[@Id]).
    /// </summary>
    internal static class InproSgmHostingProxy
    {
        /// <summary>Client aliases; the alias name is both the attribute value and the last part of the endpoint address.</summary>
        internal enum ClientAliasName
        {
            inpoint,
        }
    }

    internal static class NorneniaDAC
    {
        internal static class Client
        {
            /// <summary>The Id of the Endpoint element that holds the base address of the NorneniaWCF service.</summary>
            internal const string EndPointConfigName = "NorneniaDAC";
        }
    }
}
