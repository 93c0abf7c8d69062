/*
 * Turns a FileAssoc configuration section into a FileAssociations list that callers search by
 * extension. The handler's Create reads each FileAssoc child element and fills one FileAssociation
 * per element from its attributes through GetStr and GetBool. It returns the list in document
 * order. The list then answers lookups that ignore surrounding dots and letter case, and on demand
 * builds a comma-separated string of the extensions flagged for GDI+.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Xml;

/*
 * Section handlers to provide easy access to XML configuration settings for the entire
 * solution.
 */

namespace Ixvavik.Core
{

    public class FileAssociations : List<FileAssociation>
    {
        public FileAssociations()
            : base()
        {
        }

        /// <summary>
        /// Leading and trailing dots are stripped before matching, so ".PDF" finds an entry stored
        /// as "pdf". The lambda resolves to List.Find, which returns null when nothing matches, and
        /// a null extension throws at the Trim call.
        /// </summary>
        public FileAssociation Find(string extension)
        {
            extension = extension.Trim(new char[] { '.' });
            return Find(assoc => (String.Compare(assoc.extension, extension,StringComparison.CurrentCultureIgnoreCase)==0));
        }

        private String mNorneniaDVGdiPlusExtensions = null;
        /// <summary>
        /// Built on the first read and cached, so entries added to the list afterwards are not
        /// reflected in the string.
        /// </summary>
        public String NorneniaDVGdiPlusExtensions 
        {
            get {
                if (mNorneniaDVGdiPlusExtensions == null)
                       CreateNorneniaDVGdiPlusList();
                return mNorneniaDVGdiPlusExtensions; 
            }
        }

        private void CreateNorneniaDVGdiPlusList()
        {
            mNorneniaDVGdiPlusExtensions ="";
          foreach (FileAssociation assoc in this)
          {
              if (assoc.UseGdiPlus)
                  mNorneniaDVGdiPlusExtensions += assoc.extension + ",";
          }
          // Each matching extension is appended with a trailing comma, which is trimmed here: GDI+
          // entries tif and bmp give "tif,bmp", and no matches give an empty string.
          mNorneniaDVGdiPlusExtensions = mNorneniaDVGdiPlusExtensions.Trim(",".ToCharArray());
        }

    }

    /// <summary>
    /// Consumes and parses the file association configuration section.
    /// </summary>
    public class FileAssocSectionHandler : IConfigurationSectionHandler
    {
        #region IConfigurationSectionHandler Members

        /// <summary>
        /// Builds the list of file associations from the FileAssoc entries of the section.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            // Only direct FileAssoc children of the section are selected; the parent and
            // configContext arguments are not used.
            XmlNodeList registrations = section.SelectNodes("FileAssoc");

            FileAssociations assocList = new FileAssociations();

            foreach (XmlNode onode in registrations)
            {
                FileAssociation assoc = GetFileAssociation(onode);
                assocList.Add(assoc);
            }

            return assocList;
        }

        private bool GetBool(XmlNode node, string attrName, bool defVal)
        {
            XmlAttribute attr;
            attr = node.Attributes[attrName];
            // A missing attribute returns the default, but an empty value falls through to false
            // whatever the default is.
            if (attr == null)
                return defVal;          
            string val = attr.Value;
            if (!string.IsNullOrEmpty(val))
            {
                if (string.Equals(val, "true", StringComparison.CurrentCultureIgnoreCase) == true)
                    return true;
                // "false" in any letter case gives false; any other non-empty text, such as
                // "no" or "0", gives true.
                if (string.Equals(val, "false", StringComparison.CurrentCultureIgnoreCase) == false)
                    return true;
            }
            return false;
        }

        private string GetStr(XmlNode node, string attrName, string defVal)
        {
            XmlAttribute attr;
            attr = node.Attributes[attrName];
            if (attr == null)
                return defVal;
            string val = attr.Value;

            // An empty attribute counts as missing, so the default is returned for it too.
            if (string.IsNullOrEmpty(val))
                return defVal;
            return val;         
        }

        private FileAssociation GetFileAssociation(XmlNode node)
        {
            FileAssociation assoc = new FileAssociation();

            // The extension attribute is required: an element without it throws here, because the
            // attribute lookup yields null.
            assoc.extension=node.Attributes["extension"].Value;

            assoc.openaction = GetStr(node, "openaction", null);

            assoc.editaction = GetStr(node, "editaction", null);

            assoc.printaction = GetStr(node, "printaction", null);
  
            assoc.opencmd = GetStr(node, "opencmd", null);

            assoc.editcmd = GetStr(node, "editcmd", null);

            assoc.printcmd = GetStr(node, "printcmd", null);

            assoc.openargs = GetStr(node, "openargs", null);

            assoc.editargs = GetStr(node, "editargs", null);

            assoc.printargs = GetStr(node, "printargs", null);

            assoc.UseGdiPlus = GetBool(node, "gdiplus", false);

            assoc.UseNorneniaViewer = GetBool(node, "usepamviewer", false);

            assoc.HtmlWrap = GetBool(node, "htmlwrap", false);

            assoc.Download = GetBool(node, "download", false);

            string encodingStr = GetStr(node, "encoding", null);
            if (!string.IsNullOrEmpty(encodingStr))
            {
                try
                {
                    assoc.DefaultEncoding = Encoding.GetEncoding(encodingStr);
                }
                catch (Exception ex)
                {
                    // Any failure from Encoding.GetEncoding, such as an unrecognised name, is
                    // rethrown as an ArgumentException naming both the extension and the encoding
                    // text, with the original exception kept as the inner one.
                    throw new ArgumentException(String.Format("Unknown encoding for extension {0} : {1}", assoc.extension, encodingStr), ex);
                }
            }

            return assoc;
        }

        #endregion
    }
}
