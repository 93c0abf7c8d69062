/*
 * Describes one column of a search result or grid: its data field, format, width, type, alignment,
 * visibility and a caption that is localized through a numeric key. ConvertToColumnInfo turns it
 * into a ColumnInfo by matching enum member names. Static helpers convert alignment and type to
 * and from strings, falling back to defaults. GetColumnFormat turns named date and time tokens
 * into patterns of the current culture. The IComponent identity members are fixed stubs, and only
 * the dependent-object list holds real state.
 */
using Nornenia.API;
using Nornenia.API.Loader;
using Nornenia.API.Result;
using System;
using System.Xml.Serialization;
using wpcommon;

namespace SearchBoxCommon
{
    [Serializable]
    public class BaseColumnCommon2 : IComponent
    {
        public int RepositoryFieldID;
        public string DataField;
        private string caption;
        /// <summary>
        /// Localization key for the caption; the Caption setter replaces it with the value returned
        /// by SaveLocalization.
        /// </summary>
        public int GUID;
        public string Format;
        public string Width;
        public ColumnType2 Type;
        public Align2 Align;
        public string sortOrder;
        public string WebLinkName;
        private DependentObjectList dependentObjects;
        public bool Hidden;

        public BaseColumnCommon2()
        {
            // Starts the sort order as an empty string instead of null.
            sortOrder = "";
        }

        /// <summary>
        /// Maps Align2 and ColumnType2 to Alignment and ColumnType by member name through
        /// Enum.Parse, so a name missing from the target enum throws ArgumentException.
        /// </summary>
        public ColumnInfo ConvertToColumnInfo()
        {
            return new ColumnInfo()
            {
                Alignment = (Alignment)Enum.Parse(
                    typeof(Alignment),
                    Align.ToString()
                ),
                Caption = Caption,
                ColumnName = DataField,
                ColumnType = (ColumnType)Enum.Parse(
                    typeof(ColumnType),
                    Type.ToString()
                ),
                Format = Format,
                Hidden = Hidden,
                Width = Width
            };
        }

        /// <summary>
        /// Parsing ignores case; null or an unknown name gives NotSet.
        /// </summary>
        public static Align2 GetAlignFromString(string align)
        {
            Align2 result;

            if (Enum.TryParse<Align2>(align, true, out result))
            {
                return result;
            }

            return Align2.NotSet;
        }

        /// <summary>
        /// Parsing ignores case; null or an unknown name falls back to Text.
        /// </summary>
        public static ColumnType2 GetColumnTypeFromString(string type)
        {
            ColumnType2 result;

            if (Enum.TryParse<ColumnType2>(type, true, out result))
            {
                return result;
            }

            return ColumnType2.Text;
        }

        public static string GetStringFromAlign(Align2 align)
        {
            return align.ToString();
        }

        public static string GetStringFromColumnType(ColumnType2 type)
        {
            return type.ToString();
        }

        public string GetColumnFormat()
        {
            return GetColumnFormat(Format);
        }

        /// <summary>
        /// Each named token resolves to the current culture's DateTimeFormat; for example
        /// "ShortDatePattern ShortTimePattern" under en-US gives "M/d/yyyy h:mm tt". Any other
        /// string, and also null, is returned unchanged as a literal format.
        /// </summary>
        public static string GetColumnFormat(string format)
        {
            System.Globalization.DateTimeFormatInfo fmt = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;

            switch (format)
            {
                case "": return "";
                case "ShortDatePattern": return fmt.ShortDatePattern;
                case "LongDatePattern": return fmt.LongDatePattern;
                case "ShortTimePattern": return fmt.ShortTimePattern;
                case "LongTimePattern": return fmt.LongTimePattern;
                case "FullDateTimePattern": return fmt.FullDateTimePattern;
                case "ShortDatePattern ShortTimePattern":
                    return fmt.ShortDatePattern + " " + fmt.ShortTimePattern;
                default: return format;
            }
        }

        #region IComponent Members

        /// <summary>
        /// The setters discard their values, so ComponentID and InternalID always read "" and ID
        /// always reads 0, and XmlIgnore keeps them out of the XML.
        /// </summary>
        [XmlIgnore]
        public string ComponentID
        {
            get { return ""; }
            set { }
        }

        [XmlIgnore]
        public string InternalID
        {
            get { return ""; }
            set { }
        }

        [XmlIgnore]
        public int ID
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// The getter creates the list on demand, so it never returns null, even after null is
        /// assigned.
        /// </summary>
        public DependentObjectList DependentObjects
        {
            get
            {
                if (dependentObjects == null)
                {
                    dependentObjects = new DependentObjectList();
                }

                return dependentObjects;
            }
            set { dependentObjects = value; }
        }

        public bool RemoveDependency(IComponent component)
        {
            return DependentObjectList.RemoveDependency(
                DependentObjects,
                component,
                this
            );
        }

        #endregion IComponent Members

        /// <summary>
        /// The getter passes the stored caption by ref with the UI culture's two-letter code and
        /// GUID, so the lookup can replace it. The setter stores the text before saving it, and
        /// then keeps the key that the save returns.
        /// </summary>
        public string Caption
        {
            get
            {
                LocalizationUtility.GetCaption(
                    System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName,
                    GUID,
                    ref caption
                );

                return caption;
            }
            set
            {
                caption = value;

                GUID = wpcommon.LocalizationUtilityDB.SaveLocalization(GUID, caption);
            }
        }
    }
}
