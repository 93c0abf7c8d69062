/*
 * Serves admin-only read endpoints for archive database settings held by the configuration file
 * manager, copying id, database type, connection string and scheme into DBSettingDTO. GetDb looks
 * up one archive and treats id 0 as the system archive. GetDbDefault calls it with 0, and ListDb
 * maps every archive that ListArchives returns, forwarding the includeAll header.
 */
using inPoint.Core.AdminAPI.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.DB;
using wpcommon;

namespace inPoint.Core.AdminAPI.Settings
{
    /// <summary>
    /// The single-archive and list endpoints both return this shape, so changing it changes both
    /// responses.
    /// </summary>
    public class DBSettingDTO
    {
        public DatabaseType DbType { get; set; }
        public String DBConnectionString { get; set; }
        public String DbScheme { get; set; }
        public short Id { get; set; }
    }

    [Produces("application/json", "application/json+hateoas")]
    [ApiController]
    [AdminApiAuthorize]
    // ApiController's must always have a Route attribute already specified
    [Route("admin/v{version:apiVersion}/settings")]
    public class SettingsController : ControllerBase
    {
        private readonly ILogger<SettingsController> logger;

        public SettingsController(ILogger<SettingsController> logger)
        {
            this.logger = logger;
        }

        [HttpGet("db/{archiveId:int}", Name = "GetDb")]
        public ActionResult<DBSettingDTO> GetDb(short archiveId)
        {
            logger.LogInformation("GetDb for {archiveId}", archiveId);

            // Passing 0 selects ConfigurationFileManager.SystemArchiveId, so GET db/0 and GET
            // db/default return the same archive.
            var archiveData = ConfigurationFileManager.GetArchiveInfo(archiveId == 0 ? ConfigurationFileManager.SystemArchiveId : archiveId);

            var response = new DBSettingDTO
            {
                Id = archiveData.Id,
                DbType = archiveData.DbType,
                DBConnectionString = archiveData.DBConnectionString,
                DbScheme = archiveData.DbScheme
            };

            return Ok(response);
        }

        /// <summary>
        /// The int constraint on GetDb keeps "db/default" from matching that route, so this action
        /// handles the literal segment by calling GetDb(0).
        /// </summary>
        [HttpGet("db/default", Name = "GetDbDefault")]
        public ActionResult<DBSettingDTO> GetDbDefault()
        {
            return GetDb(0);
        }

        [HttpGet("db", Name = "ListDb")]
        public ActionResult<List<DBSettingDTO>> ListDb([FromHeader] bool includeAll)
        {
            logger.LogInformation("ListDb, includeAll: {includeAll}", includeAll);

            // includeAll comes from a request header, not the query string, and is passed to
            // ListArchives unchanged.
            var lst = ConfigurationFileManager.ListArchives(includeAll)
                .Select(_ => new DBSettingDTO
                          { 
                              Id = _.Id,
                              DbType = _.DbType,
                              DBConnectionString = _.DBConnectionString,
                              DbScheme = _.DbScheme
                          });

            // ToList runs the deferred Select here, so every archive is mapped before the response
            // is built.
            return Ok(lst.ToList());
        }
    }
}
