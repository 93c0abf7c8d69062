/*
 * Per-request context passed to custom API plugins. It exposes the HTTP request, the parsed body,
 * the cancellation token and the configuration. It resolves archive names against the configured
 * archive list, either to an open database connection or to the archive's schema name. Dispose
 * drops the held references, so the context is unusable afterwards.
 */
using inPoint.Core.SDK.Plugins;
using Microsoft.AspNetCore.Http;
using Nornenia.API;
using System;
using System.Linq;
using System.Threading;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Microsoft.Extensions.Configuration;
using wpcommon;

namespace inPoint.Core.API.Custom
{
	public class CustomPluginContext: IApiCustomPluginContext, IDisposable
	{
		/// <summary>
		/// Request and configuration must be non-null or the constructor throws
		/// ArgumentNullException, while bodyObject may be null.
		/// </summary>
		public CustomPluginContext(IPrincipalInfo user, HttpRequest request, object bodyObject, CancellationToken cancellationToken, IConfiguration configuration)
		{
			Request = request ?? throw new ArgumentNullException( nameof(request));
			BodyObject = bodyObject;
			CancellationToken = cancellationToken;
			Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		public HttpRequest Request { get; private set; }
		public object BodyObject { get; private set; }
		/// <summary>
		/// Built from scheme, "://", host (including any port) and PathBase, with no trailing
		/// slash. It throws once Dispose has nulled Request.
		/// </summary>
		public string BaseURL { get => $"{Request.Scheme}://{Request.Host}{Request.PathBase}"; }

		public NorneniaDBConnection GetDbConnection(string archiveName)
		{
			// Find database scheme an open  it's connection
			ConfigurationFileManager.ArchiveDB v = ConfigurationFileManager.ListArchives(true).FirstOrDefault(aDB => aDB.Name == archiveName);
			if (v == null)
				throw new ArgumentException("This server does not manage the '" + archiveName + "' archive", nameof(archiveName));

			return v.Connect();
		}

		/// <summary>
		/// This uses the same lookup and error as GetDbConnection but returns only the schema name,
		/// without opening a connection.
		/// </summary>
		public string GetDbSchema(string archiveName)
		{
			// Find database scheme
			ConfigurationFileManager.ArchiveDB v = ConfigurationFileManager.ListArchives(true).FirstOrDefault(aDB => aDB.Name == archiveName);
			if (v == null)
				throw new ArgumentException("This server does not manage the '" + archiveName + "' archive", nameof(archiveName));

			return v.DbScheme;
		}

		public CancellationToken CancellationToken { get; private set; }
		public IConfiguration Configuration { get; private set; }

		/// <summary>
		/// After this runs, BaseURL and any plugin access to Request, Configuration or BodyObject
		/// will see null.
		/// </summary>
		public void Dispose()
		{
			Request = null;
			Configuration = null;
			BodyObject = null;
		}
	}
}
