/*
 * Provides GET endpoints that report connection addresses of external services from configuration.
 * GetServiceUrl resolves one service: it tries the dedicated sources for IdentityServer and Web
 * first, then the UrlsConfig section. ListServiceUrl builds a map of every service from that
 * section and then overlays the dedicated sources. TryAdd filters every entry in the list,
 * dropping empty or non-absolute addresses.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using wpcommon;

namespace inPoint.Core.API.Settings
{
    /// <summary>
    /// Установка настроек внешних сервисов.
    /// </summary>
    [ProducesAttribute("application/json")]
	[ApiController]
	[Route("api/v{version:apiVersion}/settings")]
	public class SettingsController : ControllerBase
	{
		private readonly ILogger<SettingsController> _logger;
		private readonly IConfiguration _config;

		public SettingsController(ILogger<SettingsController> logger, IConfiguration config)
		{
			_logger = logger;
			_config = config;
		}

        /// <summary>
        /// Получить адрес компонента.
        /// </summary>
        /// <param name="serviceName">Идентификатор компонента.</param>
        /// <returns>Адрес подключения к компоненту.</returns>
		[HttpGet("url/{serviceName}", Name = "GetServiceUrl")]
        public ActionResult<string> GetServiceUrl(inPoint.Web.Common.Config.UrlsConfig.Service serviceName)
        {
            _logger.LogInformation("Получение информации по подключению к сервису {0}.", serviceName);
            string url = null;
            // Only IdentityServer and Web have dedicated sources. For any other service, url stays
            // null and the section lookup below decides.
            switch (serviceName)
            {
                case inPoint.Web.Common.Config.UrlsConfig.Service.IdentityServer:
                    //from server web.config
                    url = ConfigurationFileManager.IdentityAuthority;
                    break;
                // nameof resolves to the literal key "WebUrl", a top-level configuration key
                // rather than one under UrlsConfig.
                case inPoint.Web.Common.Config.UrlsConfig.Service.Web:
                    //from client web.config
                    url = _config[nameof(ConfigurationFileManager.WebUrl)];
                    break;
            }
            // The fallback also covers an empty dedicated source. The enum name forms the key, so
            // Service.Web gives "UrlsConfig:Web".
            if (string.IsNullOrEmpty(url))
            {
                url = _config[$"UrlsConfig:{serviceName}"];
            }
            // Unlike TryAdd, this path returns the address without checking that it is an absolute
            // URI.
            if (string.IsNullOrEmpty(url))
            {
                _logger.LogWarning("Отсутствует адрес подключения к сервису {0}.", serviceName);
                return NotFound($"Не удалось определить расположения сервиса {serviceName}.");
            }
            return Ok(url);
        }

        /// <summary>
        /// Получить список всех настроек подключений к компонентам.
        /// </summary>
        [HttpGet("url", Name = "ListServiceUrl")]
        public ActionResult<Dictionary<inPoint.Web.Common.Config.UrlsConfig.Service, string>> ListServiceUrl()
        {
            _logger.LogInformation("Получение информации по всем подключениям к сервисам.");
            var urls = new Dictionary<inPoint.Web.Common.Config.UrlsConfig.Service, string>();
            // Enum.GetValues yields every Service member, so each service with a non-empty,
            // absolute section entry gets a key.
            foreach (inPoint.Web.Common.Config.UrlsConfig.Service serviceName in Enum.GetValues(typeof(inPoint.Web.Common.Config.UrlsConfig.Service)))
            {
                string url = _config[$"UrlsConfig:{serviceName}"];
                TryAdd(urls, serviceName, url);
            }

            // These calls run after the section loop, so a valid dedicated source overwrites the
            // section entry for the same service. An empty or non-absolute one leaves the section
            // value in place.
            TryAdd(urls, inPoint.Web.Common.Config.UrlsConfig.Service.IdentityServer, ConfigurationFileManager.IdentityAuthority); //server.web.config
            TryAdd(urls, inPoint.Web.Common.Config.UrlsConfig.Service.Web, _config[nameof(ConfigurationFileManager.WebUrl)]); //client.web.config
            return Ok(urls);
        }

        /// <summary>
        /// Adds url only when it is non-empty and parses as an absolute URI. Invalid values are
        /// logged and skipped, and empty ones are ignored without logging.
        /// </summary>
        private void TryAdd(Dictionary<inPoint.Web.Common.Config.UrlsConfig.Service, string> urls, inPoint.Web.Common.Config.UrlsConfig.Service serviceName, string url)
        {
            if (!String.IsNullOrEmpty(url))
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                {
                    // The indexer overwrites an existing key where Add would throw, and the
                    // overlay in ListServiceUrl relies on this.
                    urls[serviceName] = url;
                }
                else
                {
                    _logger.LogWarning("Некорректный адрес подключения для сервиса {0} - {1}.", serviceName, url);
                }
            }
        }
    }
}
