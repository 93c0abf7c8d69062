/*
 * Exposes a read-only endpoint that looks up a queued job through the Unify WCF service and copies
 * it into a JobDTO. Its services arrive by constructor injection and are kept in readonly fields.
 */
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Unify.Common.Job;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace inPoint.Core.API.Jobs
{
    /// <summary>
    /// GetJob has no route template, so it answers at this route itself and binds jobId from the
    /// query string, for example GET api/v1/jobs?jobId=42.
    /// </summary>
    [Route("api/v{version:apiVersion}/jobs")]
    [Produces("application/json")]
    [inPoint.Core.API.Shared.ApiAuthorize]
    [ApiController]
    public class JobsController : Controller
    {
        private readonly ILogger logger;
        private readonly INorneniaWCF norneniaWCF;
        private readonly IPrincipalInfo currentUser;
        private readonly IUnifyWcf unifyWCF;

        public JobsController(ILogger<JobsController> logger, IPrincipalInfo currentUser, INorneniaWCF norneniaWCF, IUnifyWcf unifyWCF)
        {
            this.logger = logger;
            this.currentUser = currentUser;
            this.norneniaWCF = norneniaWCF;
            this.unifyWCF = unifyWCF;
        }

        /// <summary>
        /// Získání stavu jobu
        /// </summary>
        /// <param name="jobId">ID jobu</param>
        /// <returns>Model jobu</returns>
        /// <response code="200">Model jobu</response>
        /// <response code="400">Chybný vstup</response>
        /// <response code="401">Není autorizován</response>
        /// <response code="403">Není povolena operace</response>
        /// <response code="500">Interní chyba serveru</response>
        /// <exception cref="T:FaultException`1">Obecná chyba</exception>
        [HttpGet(Name = "GetJob")]
        [ProducesResponseType(200, Type = typeof(JobDTO))]
        [ProducesResponseType(400, Type = typeof(ApiError))]
        [ProducesResponseType(401, Type = typeof(ApiError))]
        [ProducesResponseType(403, Type = typeof(ApiError))]
        [ProducesResponseType(500, Type = typeof(ApiError))]
        public async Task<JobDTO> GetJob([Required] int jobId)
        {
            logger.LogInformation(LoggingEvents.Get, "GetJob with JobId {0} triggered", jobId);
            // This service call is synchronous, so the request thread waits on it; the async
            // signature only wraps an already-finished result.
            var job = unifyWCF.JobQueue_GetJob(jobId);

            // A finish date equal to its type's default, such as an unset DateTime, is sent as
            // null rather than as that default value. The other fields are copied one to one, and
            // the status is cast to the JobStatus enum.
            var result = new JobDTO() {JobId = job.JobId,
                                       JobMsg = job.JobMsg,
                                       JobStatus = (JobStatus)job.JobStatus,
                                       JobType = job.Jobtype ,
                                       CreateDate = job.CreateDate,
                                       FinishDate = job.FinishDate == default ? (DateTime?)null : job.FinishDate};
            // Task.FromResult gives an already completed task, so the await finishes at once
            // without switching threads.
            return await Task.FromResult(result);
        }
    }
}
