/*
 * Builds XSLT stylesheets for e-forms by running a form's own stylesheet through a base stylesheet
 * under the base directory (stylesheet.xslt for editable output, stylesheet.preview.xslt for
 * preview) and then appending an include of points.xslt. processedstylesheet saves its result in
 * the form directory and rebuilds it only when the saved file is missing, older than either input,
 * or a rebuild is forced. While rebuilding, it also inlines every include that records a cached
 * source. transformer does a similar two-step build through a temporary file and keeps the
 * compiled result in memory. The static helpers read a document's stylesheet assignment, and
 * transformnode2html writes intermediate files under the base directory and returns the root of
 * the generated document.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace Ixvavik.view.eforms
{
	public class XSLManager
	{
		/// <summary>
		/// Maps a stylesheet file name to its compiled transform; each transformer call overwrites
		/// the entry for its file name.
		/// </summary>
		private Hashtable cache;
		private DirectoryInfo basedir;

		public XSLManager()
		{
			cache = new Hashtable();
	
			// Without an explicit directory, every relative stylesheet and eforms path is resolved
			// under the application's base directory.
			basedir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			
		}

		public XSLManager(DirectoryInfo basedir)
		{
			cache = new Hashtable();
			this.basedir = basedir;
		}
		static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Trailing backslashes are stripped so paths built by appending a "\name"
		/// never contain a doubled separator, e.g. "C:\app\" becomes "C:\app".
		/// </summary>
		private string BaseDirString()
		{
			char[] charsToTrim = { '\\' };
			return basedir.FullName.TrimEnd(charsToTrim);
		}
		/// <summary>
		/// Two passes: the chosen base stylesheet is applied to the XML loaded from xslfilename and
		/// written to a temp .xsl file, then that output gets a points.xslt include appended, is
		/// saved again and is compiled.
		/// </summary>
		public XslCompiledTransform transformer(string xslfilename, bool editable)
		{
			XslCompiledTransform xsl = new XslCompiledTransform();
            if (editable)
            {
                xsl.Load(BaseDirString() + @"\stylesheet.xslt");   // editable html for browser
            }
            else
            {
                xsl.Load(BaseDirString() + @"\stylesheet.preview.xslt");   // preview html
            }

			// Allow for smoothed adding of editable fields

			string tempfilename = Path.GetTempFileName();
			tempfilename = Path.ChangeExtension(tempfilename,"xsl");

			XmlDocument xsldoc = new XmlDocument();
			xsldoc.Load(xslfilename);

			XsltArgumentList xslArgs = new XsltArgumentList();
					
			// The writer is closed in finally so the temp file is flushed before it is reloaded as
			// smoothdoc below.
			TextWriter tw = new StreamWriter(tempfilename);
			try 
			{
				xsl.Transform(xsldoc.DocumentElement, xslArgs, tw);
			}
			finally 
			{	tw.Close(); 	}
			log.Debug("Saving temporary stylesheet: "+tempfilename);	


			XmlDocument smoothdoc = new XmlDocument();
			smoothdoc.Load(tempfilename);
			XmlNode pointsnode = smoothdoc.CreateNode(XmlNodeType.Element,"xsl","include", "http://www.w3.org/1999/XSL/Transform");
			XMLUtility.AddAttribute(pointsnode, "href", BaseDirString() + @"\points.xslt");
			XmlNode n = smoothdoc.DocumentElement.AppendChild(pointsnode);

			smoothdoc.Save(tempfilename);

			xsl = new XslCompiledTransform(false);
			xsl.Load(tempfilename);

			// The stored transform is read straight back, so the caller always receives the one
			// just compiled.
			cache[xslfilename] = xsl;

			return cache[xslfilename] as XslCompiledTransform;
			
		}
		private DirectoryInfo CreateProcessedXslDir()
		{
			DirectoryInfo dir =  new DirectoryInfo(BaseDirString() + @"\processedstylesheets");
			if (!dir.Exists)
			{
				dir.Create();
			}
			return dir;
		}

		/// <summary>
		/// Resolves BaseDir\eforms\formname and throws rather than return a directory that does not
		/// exist.
		/// </summary>
		protected DirectoryInfo eformpathroot(string formname)
		{
			DirectoryInfo formnamedir = new DirectoryInfo(this.BaseDirString() + @"\eforms\" + formname);

			if (! formnamedir.Exists)
			{
				throw new ApplicationException("E-Form directory not found");
			}
			return formnamedir;
		}

		/// <summary>
		/// The form folder is the file name without its extension; for example, "order.xml" maps to
		/// eforms\order. The file is returned as given if it exists directly in that folder;
		/// otherwise filename is looked up inside the folder, and the method throws if it is not
		/// found there.
		/// </summary>
		protected FileInfo eformpath(string filename)
		{
			string formname = Path.GetFileNameWithoutExtension(filename);
			DirectoryInfo formnamedir = new DirectoryInfo(this.BaseDirString() + @"\eforms\" + formname);

			if (! formnamedir.Exists)
			{
				throw new ApplicationException("E-Form directory not found");
			}
				FileInfo file = new FileInfo(filename);

			if (file.Exists)
			{
				if (file.Directory.FullName == formnamedir.FullName)
				{
					return file;
				}
			}
			FileInfo pfile = new FileInfo(formnamedir.FullName + @"\" + filename);
			
			if (! pfile.Exists)
			{
				throw new ApplicationException("E-Form file does not exist" + pfile.FullName);
			}
			return pfile;


		}

		public FileInfo processedstylesheet(DirectoryInfo formdirectory, string stylesheetfilename,bool editable)
		{
			return processedstylesheet(formdirectory,stylesheetfilename,editable, false, false);

		}
		/// <summary>
		/// The editable and preview outputs use different file names in the form directory, so both
		/// variants can be saved side by side without overwriting each other.
		/// </summary>
		public FileInfo processedstylesheet(DirectoryInfo formdirectory, string stylesheetfilename,bool editable, bool designer, bool forceprocessing)
		{
            string xslpath;
            if (editable)
            {
                xslpath = BaseDirString() + @"\stylesheet.xslt";   // editable html for browser
            }
            else
            {
                xslpath = BaseDirString() + @"\stylesheet.preview.xslt";  // preview html
            }

			// Checked before loading so a missing install fails with the full path in the message.
			if (! File.Exists(xslpath))
			{
				throw new System.IO.FileNotFoundException("xsl file not found" + xslpath + "  return to NORNENIA Services and reinstall!");
			}

			XslCompiledTransform xsl = new XslCompiledTransform(false);			
			xsl.Load(xslpath);
			
			
			string processedstylesheetfilepath;
			if (editable)
			{
				processedstylesheetfilepath = Path.Combine(formdirectory.FullName, "processedstylesheet.editable.xslt");
			}
			else
			{
				processedstylesheetfilepath = Path.Combine(formdirectory.FullName, "processedstylesheet.xslt");
			}
			FileInfo processedstylesheetinfo = new FileInfo(processedstylesheetfilepath);
			FileInfo xslinfo = new FileInfo(xslpath);
			FileInfo eformssheetinfo = new FileInfo(Path.Combine(formdirectory.FullName, stylesheetfilename));
			
			//If we haven't processed this one newer yet or the eforms stylesheet has been updated since 
			// then process it
			if (! processedstylesheetinfo.Exists  ||
				processedstylesheetinfo.LastWriteTime < eformssheetinfo.LastWriteTime ||
				processedstylesheetinfo.LastWriteTime < xslinfo.LastWriteTime ||
				forceprocessing)
			{
				// Example of the rule: if the processed file was written at 10:00 and the form
				// stylesheet was saved at 10:05, it is rebuilt; touching the base stylesheet
				// likewise invalidates every form's saved output.
				XmlReader reader = XmlReader.Create(eformssheetinfo.FullName);
			
				processedstylesheetinfo.Delete();
				
				TextWriter tw = new StreamWriter(processedstylesheetfilepath);
				try 
				{
					XsltArgumentList xslArgs = new XsltArgumentList();
					// Passes the designer flag to the base stylesheet as a boolean parameter with
					// an empty namespace URI.
					xslArgs.AddParam("designer", "", designer);
					xsl.Transform(reader, xslArgs, tw);
				}
				finally 
				{	tw.Close(); reader.Close();	}
			
			
			
			
				//*******************************************************************
				// Add the points library to the saved file after the fact
				// this is so we can update the points library on-the-fly.
				// We do this because a quick search 
				// on the web didn't show any options for including an external
				// document with dynamic paths and file ordering
				// a top-level xsl:include directive would be ideal.
				addpointslibrarytoprocessedstylesheet(formdirectory, processedstylesheetinfo);

			}
			return processedstylesheetinfo;
		}
		
		/// <summary>
		/// Appends the points.xslt include and an empty xsl:stylesheet (version 1.0) under the root
		/// element. Then, for every xsl:include carrying data-cached-source, it copies that file's
		/// text into the new element inside an xslcontainer wrapper and removes the include.
		/// Finally it saves the document back to the same file.
		/// </summary>
		private void addpointslibrarytoprocessedstylesheet(DirectoryInfo formdirectory, FileInfo xslfilepath)
		{			
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.Load(xslfilepath.FullName);

			XmlNode points = xmldoc.CreateNode(XmlNodeType.Element,"xsl","include", "http://www.w3.org/1999/XSL/Transform");
			XMLUtility.AddAttribute(points, "href", BaseDirString() + @"\points.xslt");
			XmlNode n = xmldoc.DocumentElement.AppendChild(points);

			// add dummy document element for namespaces:
			
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
			nsmgr.AddNamespace("xsl","http://www.w3.org/1999/XSL/Transform");
			
			XmlNode dummy = xmldoc.CreateNode(
				XmlNodeType.Element,
				"xsl",
				"stylesheet",
				"http://www.w3.org/1999/XSL/Transform");
			
			XMLUtility.AddAttribute(dummy, "version","1.0");
			xmldoc.DocumentElement.AppendChild(dummy);
			
			// The points include appended above has no data-cached-source attribute, so it is
			// never selected here and stays an ordinary include.
			XmlNodeList sources = xmldoc.SelectNodes("//xsl:include[@data-cached-source]",nsmgr);
            XmlTextWriter writer;
			foreach (XmlNode includenode in sources)
			{
				string source = "";

				if (includenode.Attributes["data-cached-source"] != null)
				{
					source = includenode.Attributes["data-cached-source"].Value;
				}

				// Falls back to the same file name in the form directory when the recorded path is
				// gone; for example, "D:\old\lib.xslt" becomes formdir\lib.xslt.
				if (! File.Exists(source))
				{
					source = formdirectory.FullName + @"\" + Path.GetFileName(source);
				}
					
				// If neither path exists, the include is left untouched.
				if (File.Exists(source))
				{
                    TextReader tr = null;
                    string content;
                    try
                    {
                        tr = new StreamReader(source);
                        content = tr.ReadToEnd();

                        // Each readable source is appended to the dummy element's content, so after
                        // the loop every inlined file remains inside it; the include
                        // itself is removed in every case so the transform does not load the file
                        // again.
                        dummy.InnerXml += "<xslcontainer>" + content + "</xslcontainer>";
                        XmlNode includedcontent = includenode.ParentNode.RemoveChild(includenode);

                    }
					catch (System.Exception ex)
					{
						// If reading or parsing the content fails, RemoveChild is not reached, so
						// that include stays in place and the loop moves on to the next one.
						wpcommon.Logger.Log.Error("Failed to cache source: " + source, ex);
					}
                    finally
                    {
                        if (tr != null)
                           tr.Close();
                    }
				}

				
			}
			// A null encoding makes XmlTextWriter write UTF-8, and Formatting.None saves the file
			// without added indentation.
			writer = new XmlTextWriter(xslfilepath.FullName,null);
			writer.Formatting = Formatting.None;
			
			xmldoc.Save(writer);
			writer.Close();

		}

		/// <summary>
		/// When several assignments exist, the last one in document order wins; for example,
		/// elements holding "a.xslt" then "b.xslt" give "b.xslt". With none, the method throws, so
		/// hasxslview lets callers check first.
		/// </summary>
		public static string currentxslview(XmlDocument doc)
		{
			XmlNodeList xslviewelements =  doc.GetElementsByTagName("data-eform-stylesheet");
			if (xslviewelements.Count <=0)
			{
				throw new ApplicationException("Missing stylesheet assignment");
			}
			return xslviewelements[xslviewelements.Count-1].InnerText;
		}

		public static bool hasxslview(XmlDocument doc)
		{
			XmlNodeList xslviewelements =  doc.GetElementsByTagName("data-eform-stylesheet");
			return xslviewelements.Count > 0;
		}

		public void CleanProcessedStyleSheets()
		{
			return;
		}

		/// <summary>
		/// Unlike the other methods, paths here come from basedir.ToString() without trimming
		/// trailing backslashes. Intermediate output goes to stylesheet.html.xslt, which is then
		/// applied to xmldoc to produce generatedstylesheet.html.xslt, whose root is returned.
		/// </summary>
		public XmlNode transformnode2html(XmlDocument xmldoc, XmlDocument xsl, XmlNode xslnode)
		{
			// This element is appended to the caller's xsl document, so that document is changed
			// as a side effect of the call.
			XmlNode viewtemplate = xsl.CreateNode(XmlNodeType.Element,"xsl","stylesheet", "http://www.w3.org/1999/XSL/Transform");
			XMLUtility.AddAttribute(viewtemplate, "match", "data-eform-stylesheet");
			XmlNode n = xsl.DocumentElement.AppendChild(viewtemplate);

			string stylesheetInfoPath = this.basedir?.ToString() + @"\stylesheet.xslt";
		
			//***************************
			// Apply stylesheet 
			XslTransform t = new XslTransform();
			t.Load(stylesheetInfoPath);

			TextWriter tw = new StreamWriter(this.basedir?.ToString() + @"\stylesheet.html.xslt");
		
			XsltArgumentList xslArgs = new XsltArgumentList();
			xslArgs.AddParam("designer", "", true);
			
			t.Transform(xslnode, xslArgs, tw);

			tw.Close();


			t = new XslTransform();
			t.Load(this.basedir?.ToString() + @"\stylesheet.html.xslt");

			string htmlstylesheetfilename = this.basedir?.ToString() + @"\generatedstylesheet.html.xslt";
			tw = new StreamWriter(htmlstylesheetfilename);
					
			XmlNode n1 = xmldoc.DocumentElement.SelectSingleNode("//data");
			 
		 
			XmlDocument OutDoc = new XmlDocument();

			OutDoc.LoadXml(n1.OuterXml);

		 
			try
			{
			
				t.Transform(xmldoc.DocumentElement, null, tw);
			}
			catch (System.Exception ex)
			{
				log.Error(ex.ToString());
				// The exception is logged and rethrown with its stack intact, and the finally
				// block still closes the writer.
				throw;
			}
			finally
			{
				tw.Close();

			}
			XmlDocument htmldoc = new XmlDocument();
			htmldoc.Load(htmlstylesheetfilename);
			
			return htmldoc.DocumentElement;		
		}
	}
}
