/*
 * Defines the shape of a health report and condenses per-backend status entries into one summary.
 * The summary is filtered by a regular expression on backend names and rated by the worst matching
 * status.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using inPoint.Core.API.Shared;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace inPoint.Core.API.Health
{
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/health")]
    [Produces("application/json", "application/xml")]
    [ApiAuthorize]
    [ApiController]
    public class HealthController : Controller
    {

        public class SummaryStatus
        {
            public BackendStatusValues Status;
            public string Selector;

            public BackendStatus[] Backends;
        }

        public class BackendStatus
        {
            public string Backend;
            public BackendStatusValues Status;
            public string Details;
        }

        public enum BackendStatusValues { OK = 0, INFO = 1, ERROR = 2};

        private static async Task<SummaryStatus> summaryHealth(string selector, params BackendStatus[] backends)
        {
            await Task.Yield();
            // A null or empty selector matches every backend. Matching is unanchored, so "db" also
            // selects "mongodb".
            var backendSelector = new Regex(string.IsNullOrEmpty(selector) ? @".*" : selector);

            var result = backends.Where(st => backendSelector.IsMatch(st.Backend)).ToArray();

            // When nothing matches, the result is null, not an empty summary. Max relies on the
            // enum order, so statuses OK and ERROR rate the summary ERROR.
            return result.Length > 0? new SummaryStatus() { Selector = selector, Backends = result, Status = result.Select(st => st.Status).Max()}: null;
        }
    }
}
