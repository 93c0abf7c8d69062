/*
 * Opens archive connections for a user, built from principal info or from a NorneniaUser, or with
 * no user at all, and renders an archived e-form file to HTML. GetEFormHTML downloads the file
 * into the cache folder and loads it as XML. It then asks XSLManager for the view version and the
 * processed stylesheet, runs the XSLT into a string, and deletes the downloaded copy in a finally
 * block whether rendering succeeds or fails.
 */
using Nornenia.Archive;
using Nornenia.Archive.Common;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web;
using Ixvavik.view.eforms;
using Nornenia.Archive.API;
using Nornenia.API;

namespace wpcommon
{
	public class NorneniaArchiveHelper
	{
		public static INorneniaArchive ConnectForUser(IPrincipalInfo user, string userMachineName = null)
		{
			// A missing tenant id is passed to PAUser as 0.
			PAUser puser = new PAUser(user.Id, user.Name, user.TenantId ?? 0);
			return NorneniaArchiveConnect.GetNorneniaArchive(puser, userMachineName);
		}

		public static INorneniaArchive ConnectForUser(NorneniaUser norneniaUser, string userMachineName = null)
		{
			PAUser puser = new PAUser(norneniaUser.Id.Value, norneniaUser.Name, norneniaUser.TenantId);
			return NorneniaArchiveConnect.GetNorneniaArchive(puser, userMachineName);
		}

		public static PAUser GetArchivePAUser(NorneniaUser norneniaUser)
		{
			return new PAUser(norneniaUser.Id.Value, norneniaUser.Name, norneniaUser.TenantId);
		}

		public static INorneniaArchive ConnectForServerAnonymous()
		{
			return NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
		}

		public static string GetEFormHTML(INorneniaArchive paa, INorneniaFileInfo pf, string cacheRoot)
		{
			// It starts empty so the finally block deletes a file only once the download has
			// returned a path.
			string filename = string.Empty;
			try
			{
				filename = Nornenia.Archive.NorneniaArchiveAccess.NorneniaArchiveHelper.DownloadFile(paa, pf, cacheRoot);
				FileInfo fi = new FileInfo(filename);
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.Load(filename);
				// The name of the root's first child picks the form type. Its stylesheets are
				// expected in a subfolder of that name inside the download folder.
				string docname = xmldoc.DocumentElement.FirstChild.Name;
				string version = string.Empty;
				#region Get Current XSL View
				version = Ixvavik.view.eforms.XSLManager.currentxslview(xmldoc);
				#endregion

				#region Open Stylesheet
				XSLManager xslm = new XSLManager(fi.Directory.Parent);
				DirectoryInfo di = new DirectoryInfo(fi.DirectoryName + @"\" + docname);

				bool caching = wpcommon.ConfigurationFileManager.EformCaching;
				// The caching flag comes from ConfigurationFileManager.EformCaching and is handed
				// to XSLManager with the version and form folder.
				FileInfo processedstyle = xslm.processedstylesheet(di, version, false, false, caching);

				XslCompiledTransform myXslTransform = new XslCompiledTransform();
				try
				{
					myXslTransform.Load(processedstyle.FullName);
				}
				catch (Exception ex)
				{
					// Stylesheet load errors are wrapped with the original kept as the inner
					// exception. The finally block still removes the downloaded file.
					throw new ApplicationException("Could not render PAA file. The Eform style sheet is not correctly configured.", ex);
				}

				StringBuilder results = new StringBuilder();
				TextWriter tw = new StringWriter(results);
				using (XmlTextWriter writer = new XmlTextWriter(tw))
				{
					writer.Formatting = Formatting.None;
					XsltArgumentList xslArg = new XsltArgumentList();
					// The stylesheet receives RenderBackLinks as false and BackLinkText as empty.
					xslArg.AddParam("RenderBackLinks", "", false);
					xslArg.AddParam("BackLinkText", "", "");

					myXslTransform.Transform(xmldoc.DocumentElement, xslArg, writer);
					// The string is taken before the writer is disposed. The downloaded file is
					// deleted after this return runs.
					return results.ToString();
				}
				#endregion
			}
			finally
			{
				if (!string.IsNullOrEmpty(filename))
				{
					System.IO.File.Delete(filename);
				}
			}
		}
	}
}
