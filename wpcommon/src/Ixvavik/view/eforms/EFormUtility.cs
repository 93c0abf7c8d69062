/*
 * Manages a temp folder for eform output and renders eform XML to HTML. EformTempDir creates the
 * folder and caches its path. The delete methods remove either the whole folder or only the
 * subfolders tied to a session id. GetEFormHtml applies a stylesheet prepared by XSLManager to an
 * XML file in the destination directory and writes the HTML result beside it.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Xsl;
using System.Xml;
using log4net;

namespace Ixvavik.view.eforms
{
    public class EFormUtility
    {
        private static readonly ILog log = LogManager.GetLogger("EFormUtility");

        private static string _eformTempDir;
        public static string EformTempDir
        {
            get
            {
                // The path is cached in a static field after the first read and then returned
                // without checking that the folder still exists, so a read after
                // DeleteAllEformTempDirs does not recreate it.
                if (string.IsNullOrEmpty(_eformTempDir))
                {
                    // The NORNENIAPrintTemp parent is created first, then the eform folder inside it;
                    // the path always ends with a backslash.
                    string eformdir = Path.GetTempPath() + @"NORNENIAPrintTemp\";
                    if (!Directory.Exists(eformdir))
                        Directory.CreateDirectory(eformdir);

                    eformdir += @"eform\";
                    if (!Directory.Exists(eformdir))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(eformdir);
                    }

                    _eformTempDir = eformdir;
                }
                return _eformTempDir;
            }
        }

        /// <summary>
        /// Unconditionally deletes the eform directory under the temp path NORNENIAPrintTemp recursively.
        /// </summary>
        public static void DeleteAllEformTempDirs()
        {
            log.Debug(string.Format("Deleting EFormTempDir {0}...", EformTempDir)); 
            DirectoryInfo di = new  DirectoryInfo(EformTempDir);
            // The recursive delete removes every session's subfolders and files along with the
            // eform folder itself.
            di.Delete(true);
        }

        /// <summary>
        /// Deletes all dirs under the temp path NORNENIAPrintTemp/eform that include this session id.
        /// </summary>
        public static void DeleteEformTempDir(string sessionId)
        {
            log.Debug(string.Format("Deleting EFormTempDir with sessionId {0} in {1}...", sessionId, EformTempDir)); 
            DirectoryInfo eformdi = new DirectoryInfo (EformTempDir);
            foreach (DirectoryInfo di in eformdi.GetDirectories())
            {
                // Only folders whose name holds the session id, not preceded by a letter or digit and
                // followed by "_", are removed, so neither "12" nor "23" matches a folder for "123".
                if (HoldsSessionId(di.Name, sessionId))
                    di.Delete(true);
            }
        }

        /// <summary>
        /// Example: for session id "123", the name "x-123_a" matches at index 2 because "-" is not
        /// a letter or digit, while "0123_a" is rejected because "0" comes before the hit.
        /// </summary>
        private static bool HoldsSessionId(string name, string sessionId)
        {
            string token = sessionId + "_";
            int i = name.IndexOf(token, StringComparison.Ordinal);
            while (i >= 0)
            {
                if (i == 0 || !char.IsLetterOrDigit(name[i - 1]))
                    return true;
                // The search resumes one character past the rejected hit, so a later occurrence,
                // as in "0123_a_123_b", can still match.
                i = name.IndexOf(token, i + 1, StringComparison.Ordinal);
            }
            return false;
        }

        public static FileInfo GetEFormHtml(DirectoryInfo nornenia4WebDirectory,DirectoryInfo destinationDirectory, string xmlFileName, string xslFileName, string htmlFileName)
        {
            return GetEFormHtml(nornenia4WebDirectory, destinationDirectory, xmlFileName, xslFileName, htmlFileName, false);
        }
        public static FileInfo GetEFormHtml(DirectoryInfo nornenia4WebDirectory, DirectoryInfo destinationDirectory, string xmlFileName, string xslFileName, string htmlFileName,bool editable)
        {
            // The XML input and the HTML output are both resolved inside destinationDirectory; the
            // output replaces any existing file and is encoded as UTF-8.
            FileInfo xmlFile = new FileInfo(Path.Combine(destinationDirectory.FullName, xmlFileName));
            FileInfo xslFile = new FileInfo(Path.Combine(destinationDirectory.FullName, xslFileName));
            FileInfo htmlFile = new FileInfo(Path.Combine(destinationDirectory.FullName, htmlFileName));

            XSLManager xslManager = new XSLManager(nornenia4WebDirectory);

            // The editable flag only reaches the stylesheet preparation; the transform itself
            // always gets asDIV false and an empty editpath.
            FileInfo xslResult = xslManager.processedstylesheet(destinationDirectory, xslFileName,editable);
            XslTransform xst = new XslTransform();
            xst.Load(xslResult.FullName);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFile.FullName);
            // The using block disposes the writer, which flushes the HTML to disk before the
            // FileInfo is returned.
            using (XmlTextWriter writer = new XmlTextWriter(new StreamWriter(htmlFile.FullName, false, Encoding.UTF8)))
            {
                XsltArgumentList parms = new XsltArgumentList();
                parms.AddParam("asDIV", "", false);
                parms.AddParam("editpath", "", "");
                xst.Transform(xmlDoc.DocumentElement, parms, writer);
            }
            return htmlFile;
        }
    }
}
