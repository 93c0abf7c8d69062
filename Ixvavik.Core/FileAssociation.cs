using System.Text;

namespace Ixvavik.Core
{
    /// <summary>
    /// How files of one extension are opened, edited and printed: one FileAssoc entry of the
    /// FileAssociations configuration section (see FileAssocSectionHandler). The lower-case fields
    /// carry the attribute names of the entry.
    /// </summary>
    public partial class FileAssociation
    {
        /// <summary>Extension without leading or trailing dots, e.g. "pdf".</summary>
        public string extension;

        public string openaction;
        public string editaction;
        public string printaction;

        public string opencmd;
        public string editcmd;
        public string printcmd;

        public string openargs;
        public string editargs;
        public string printargs;

        /// <summary>Rendered with GDI+ ("gdiplus" attribute).</summary>
        public bool UseGdiPlus { get; set; }

        /// <summary>Shown in the Nornenia viewer ("usepamviewer" attribute).</summary>
        public bool UseNorneniaViewer { get; set; }

        public bool HtmlWrap { get; set; }

        public bool Download { get; set; }

        /// <summary>Encoding of text content; null when the entry names none.</summary>
        public Encoding DefaultEncoding { get; set; }

        public FileAssociation()
        {
        }

        /// <summary>
        /// An association that opens, edits and prints with the given actions. Dots around the
        /// extension are removed, the same way FileAssociations.Find normalizes the extension it
        /// looks for, so ".pdf" is stored as "pdf" and is found again by Find(".pdf").
        /// </summary>
        public FileAssociation(string extension, string openaction, string editaction, string printaction, bool useNorneniaViewer)
        {
            this.extension = extension?.Trim('.');
            this.openaction = openaction;
            this.editaction = editaction;
            this.printaction = printaction;
            this.UseNorneniaViewer = useNorneniaViewer;
        }
    }
}
