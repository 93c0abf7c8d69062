using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Plugins;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using inPoint.Core.API.Shared;
using inPoint.Core.Plugins;
using inPoint.Core.Shared;
using Nornenia.API;

namespace inPoint.Core.API.Custom {
	/// <summary>
	/// Controlador de API de complementos personalizados
	/// </summary>
	[Route("api/v{version:apiVersion}/custom")]
	[ApiAuthorize]
	[ApiController]
	[Produces("application/json")]
	public class CustomController : Controller {

		private readonly ILogger _logger;
		private readonly IPrincipalInfo _currentUser;
		private readonly IPluginManager _pluginManager;
		private readonly IConfiguration _configuration;

		/// <inheritdoc />
		public CustomController(ILogger<CustomController> logger, IPluginManager pluginManager, IConfiguration configuration, IPrincipalInfo currentUser) {
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
			_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			_currentUser = currentUser;
		}

		/// <summary>
		/// Obtiene la lista de complementos habilitados
		/// </summary>
		/// <returns>Lista de complementos personalizados</returns>
		[HttpGet(Name = "GetPlugins")]
		public async Task<PluginStatusDTO<IApiCustomPlugin, IApiCustomPluginMetadata>[]> GetPlugins() {
			// Both a null and an empty list produce an empty array instead of an error.
			if (_pluginManager.CustomPlugins?.Any() != true) {
				return Array.Empty<PluginStatusDTO<IApiCustomPlugin, IApiCustomPluginMetadata>>();
			}

			var plugins = _pluginManager.CustomPlugins.Select(GetCustomPluginData);
			await Task.Yield();
			return plugins.ToArray();
		}

		/// <summary>
		/// Retorna el enlace de ejecución de un complemento habilitado
		/// </summary>
		/// <param name="pluginStatus">Complemento custom</param>
		/// <returns>Enlace del complemento, o null si no está habilitado</returns>
		private string GetHref(IPluginStatus<IApiCustomPlugin, IApiCustomPluginMetadata> pluginStatus) {
			// Disabled extensions are listed without a link.
			if (!pluginStatus.Enabled) {
				return null;
			}
			return Url.Link("ExecutePlugin", new { pluginName = ((IPluginMetadata)pluginStatus.Metadata).Name });
		}

		/// <summary>
		/// Ejecuta un complemento personalizado
		/// </summary>
		/// <param name="pluginName">Nombre del complemento</param>
		/// <param name="cancellationToken">Token de cancelación de la operación</param>
		/// <param name="_swaggerQueryParam">Parámetro de consulta para que el doc. de Swagger muestre más detalles</param>
		/// <response code="404">El complemento no existe</response>
		/// <response code="204">El complemento se ejecutó correctamente, pero no devolvió datos.</response>
		/// <returns>Resultado de la ejecución del complemento</returns>
		[HttpGet]
		[Route("{pluginName}", Name = "ExecutePlugin")]
		[ProducesResponseType(200, Type = typeof(object))]
		[ProducesResponseType(204)]
		[ProducesResponseType(404, Type = typeof(ApiError))]
		public Task<IActionResult> ExecutePlugin(
			[Required] string pluginName,
			CancellationToken cancellationToken,
			[FromQuery] string _swaggerQueryParam) {
			return ExecutePluginParam(pluginName, cancellationToken, _swaggerQueryParam, null);
		}

		/// <summary>
		/// Instancia e inicializa el complemento sólo la primera vez que se solicita.
		/// </summary>
		private bool InitializePlugin(string pluginName, IApiCustomPlugin plugin, bool initialized) {
			if (initialized) {
				return false;
			}
			_logger.LogDebug("Instanciando el plugin {PluginName}", pluginName);
			try {
				var logger = ApplicationLogging.CreateLogger($"Custom.{pluginName}");
				var assemblyPath = new Uri(plugin.GetType().Assembly.CodeBase).LocalPath;

				var jsonFile = assemblyPath + ApplicationConstants.ConfigFileName;
				// Paths are built by appending to the full assembly path, so the environment file
				// sits beside the base file with ".env.<environment>" inserted before the config
				// suffix; the base file is loaded first so environment values override it.
				var jsonFileEnv = assemblyPath + ".env." + Environment.GetEnvironmentVariable(ApplicationConstants.EnvironmentKey) + ApplicationConstants.ConfigFileName;
				// Without the base settings file the extension gets a null configuration, even if
				// an environment file exists; it still receives the base file path.
				var config = !System.IO.File.Exists(jsonFile) ? null :
					new ConfigurationBuilder()
						.AddJsonFile(jsonFile, true)
						.AddJsonFile(jsonFileEnv, optional: true)
						.Build();

				plugin.Initialize(logger, config, jsonFile);
				_logger.LogDebug("Plugin {PluginName} instanciado", pluginName);
				return true;
			} catch (Exception exp) {
				_logger.LogError(exp, "Error al instanciar el plugin {PluginName}", pluginName);
				// Rethrown so the caller turns it into a 500; a singleton's flag stays false and
				// the next request retries setup.
				throw;
			}
		}

		/// <summary>
		/// Retorna los datos relacionados a un complemento
		/// </summary>
		/// <param name="pluginStatus">Complemento custom</param>
		/// <returns>Datos del complemento</returns>
		private PluginStatusDTO<IApiCustomPlugin, IApiCustomPluginMetadata> GetCustomPluginData(
			IPluginStatus<IApiCustomPlugin, IApiCustomPluginMetadata> pluginStatus
		) {
			return PluginStatusDTO<IApiCustomPlugin, IApiCustomPluginMetadata>.Create(
				pluginStatus,
				GetHref(pluginStatus)
			);
		}

		/// <summary>
		/// Ejecuta un complemento personalizado
		/// </summary>
		/// <param name="pluginName">Nombre del complemento</param>
		/// <param name="cancellationToken">Token de cancelación de la operación</param>
		/// <param name="_swaggerQueryParam">Parámetro de consulta para que el doc. de Swagger muestre más detalles</param>
		/// <param name="bodyObject">Contenido del cuerpo de la petición</param>
		/// <response code="404">El complemento no existe</response>
		/// <response code="204">El complemento se ejecutó correctamente, pero no devolvió datos.</response>
		/// <returns>Resultado de la ejecución del complemento</returns>
		[HttpPost]
		[Route("{pluginName}", Name = "ExecutePluginParam")]
		[ProducesResponseType(200, Type = typeof(object))]
		[ProducesResponseType(204)]
		[ProducesResponseType(404, Type = typeof(ApiError))]
		public async Task<IActionResult> ExecutePluginParam(
			[Required] string pluginName,
			CancellationToken cancellationToken,
			[FromQuery] string _swaggerQueryParam,
			[FromBody] object bodyObject) {
			// The context is disposed when the request ends, so extensions should not keep it
			// beyond Execute.
			using var context = new CustomPluginContext(_currentUser, Request, bodyObject, cancellationToken, _configuration);
			try {
				// The Swagger-only query value replaces the query string the extension sees
				// through the context, letting the documentation UI pass arbitrary parameters.
				if (!String.IsNullOrEmpty(_swaggerQueryParam)) {
					context.Request.QueryString = new QueryString("?" + _swaggerQueryParam);
				}
				// The second indexer argument is passed as true; a null status means no extension
				// matches the name and becomes a 404.
				var pluginStatus = _pluginManager.CustomPlugins[pluginName, true];
				if (pluginStatus == null) {
					throw new ApiException(LoggingEvents.GetItem, 404, "El complemento '" + pluginName + "' no existe");
				}
				var plugin = pluginStatus.Plugin;
				// A status with no extension instance yields a null action result rather than a
				// 404.
				if (plugin == null) return null;
				switch (pluginStatus) {
					// Singleton extensions keep their flag, so InitializePlugin returns false once
					// set and setup runs once; storing that false is harmless because it only runs
					// when the flag is already true.
					case SingletonPluginStatus<IApiCustomPlugin, IApiCustomPluginMetadata> s: s.Initialized = InitializePlugin(pluginName, plugin, s.Initialized); break;
					// Non-singleton statuses are set up on every request, since false is always
					// passed as the flag.
					case PluginStatus<IApiCustomPlugin, IApiCustomPluginMetadata> s: s.Initialized = InitializePlugin(pluginName, plugin, false); break;
					default: var initializedPlugin = InitializePlugin(pluginName, plugin, false); break;
				}
				try {
					using (_logger.BeginScope<string>(pluginName)) {
						_logger.LogDebug("Ejecutando plugin {PluginName}", pluginName);
						var result = await plugin.Execute(context);
						_logger.LogDebug("Plugin {PluginName} ejecutado correctamente. ¿Resultado {PluginResult(result)}?", pluginName, result);

						// PluginResult is tested before IActionResult, so a PluginResult that also
						// implemented IActionResult would still get its own status and content
						// type.
						switch (result) {
							case PluginResult pluginResult:
								Response.ContentType = pluginResult.ContentType;
								return StatusCode(pluginResult.Status, pluginResult.Result);
							case IActionResult actionResult:
								return actionResult;
							default:
								// A null result maps to 204 No Content; any other object is
								// returned as JSON with 200.
								if (result == null) {
									return StatusCode(204);
								}
								return StatusCode(200, result);
						}
					}
				} catch (Exception exception) {
					_logger.LogError(exception, "Error al ejecutar el plugin {PluginName}", pluginName);
					throw;
				}
			} catch (ApiException) {
				throw;
			} catch (NotImplementedException exception) {
				throw new ApiException(exception, LoggingEvents.UpdateItem, 501) { ApiMessage = "Error al ejecutar el complemento '" + pluginName + "'. " + exception.Message };
			} catch (Exception exception) {
				throw new ApiException(exception, LoggingEvents.UpdateItem, 500) { ApiMessage = "Error al ejecutar el complemento '" + pluginName + "'. " + exception.Message };
			}
		}
	}
}
