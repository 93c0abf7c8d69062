using log4net;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    // backend.LogError(message) as TemplateFetcher calls it: the error goes to the doc-template log
    // (the logger Service uses), the caller goes on.
    public static class ServiceBackendExtensions
    {
        private static readonly ILog log = LogManager.GetLogger("Nornenia.Unify.WCF.DocTemplates");

        public static void LogError(this IServiceBackend backend, string message)
        {
            log.Error(message);
        }
    }
}
