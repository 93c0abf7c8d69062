using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Nornenia.Archive
{
    /// <summary>
    /// Identifies one archived document: archive location, archive, archive unit and the document id
    /// within that unit. The text form is "location.archive.unit.docid" (for example "0.3.1.000123");
    /// the prefix of a unit is the same text up to and including the dot before the document id.
    /// An empty EID (default constructor) has location, archive and unit 0 and no document id.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class EID : IEquatable<EID>
    {
        private const char Separator = '.';

        [DataMember]
        public short Location { get; private set; }

        [DataMember]
        public short Archive { get; private set; }

        [DataMember]
        public short ArchiveUnit { get; private set; }

        [DataMember]
        public string DocID { get; set; }

        public EID()
        {
            DocID = string.Empty;
        }

        /// <summary>
        /// Parses the text form; throws ArgumentException when the text is not a valid EID.
        /// </summary>
        public EID(string textEid)
        {
            EID parsed;
            string error;
            if (!TryParse(textEid, out parsed, out error))
            {
                throw new ArgumentException(string.Format("'{0}' is not a valid EID: {1}", textEid, error), nameof(textEid));
            }
            Location = parsed.Location;
            Archive = parsed.Archive;
            ArchiveUnit = parsed.ArchiveUnit;
            DocID = parsed.DocID;
        }

        /// <summary>
        /// The EID of an archive unit without a document id; used for <see cref="Prefix"/>.
        /// </summary>
        public EID(short location, short archive, short archiveUnit)
            : this(location, archive, archiveUnit, string.Empty)
        {
        }

        public EID(short location, short archive, short archiveUnit, string docId)
        {
            Location = location;
            Archive = archive;
            ArchiveUnit = archiveUnit;
            DocID = docId ?? string.Empty;
        }

        /// <summary>The text form, "location.archive.unit.docid".</summary>
        public string TextEid
        {
            get { return Prefix() + DocID; }
        }

        /// <summary>Text of the archive unit the document lies in: "location.archive.unit.".</summary>
        public string Prefix()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{3}{1}{3}{2}{3}", Location, Archive, ArchiveUnit, Separator);
        }

        /// <summary>The form used inside item URIs and paths; the text form holds no URI separators.</summary>
        public string PathFormat()
        {
            return TextEid;
        }

        public override string ToString()
        {
            return TextEid;
        }

        /// <summary>Returns the parsed EID, or null when the text is not a valid EID.</summary>
        public static EID TryParse(string textEid)
        {
            EID eid;
            string error;
            return TryParse(textEid, out eid, out error) ? eid : null;
        }

        private static bool TryParse(string textEid, out EID eid, out string error)
        {
            eid = null;
            if (string.IsNullOrWhiteSpace(textEid))
            {
                error = "empty";
                return false;
            }
            // The document id is the rest after the third separator and may itself hold separators.
            string[] parts = textEid.Trim().Split(new[] { Separator }, 4);
            if (parts.Length != 4)
            {
                error = "expected location.archive.unit.docid";
                return false;
            }
            short location, archive, unit;
            if (!short.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out location)
                || !short.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out archive)
                || !short.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out unit))
            {
                error = "location, archive and unit must be numbers";
                return false;
            }
            if (parts[3].Length == 0)
            {
                error = "document id missing";
                return false;
            }
            eid = new EID(location, archive, unit, parts[3]);
            error = null;
            return true;
        }

        public bool Equals(EID other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return Location == other.Location && Archive == other.Archive && ArchiveUnit == other.ArchiveUnit
                && string.Equals(DocID, other.DocID, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EID);
        }

        public override int GetHashCode()
        {
            return TextEid.GetHashCode();
        }

        public static bool operator ==(EID a, EID b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(EID a, EID b)
        {
            return !(a == b);
        }
    }
}
