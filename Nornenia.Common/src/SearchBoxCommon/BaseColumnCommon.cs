/*
 * Describes one display column through public fields: field id, data field, caption, format,
 * width, type and alignment. Static helpers convert alignment between the enum and lowercase text,
 * and pass column-type conversion on to BaseColumnCommon2. GetColumnFormat turns a format keyword
 * into a concrete pattern taken from the supplied DateTimeFormatInfo, and passes any other format
 * through unchanged.
 */
using System;
using System.Globalization;
using System.Web;
using System.Xml.Serialization;

using Nornenia;
using Nornenia.API;

namespace SearchBoxCommon
{
    [Serializable]
    public class BaseColumnCommon
    {
        public int RepositoryFieldID;
        public string DataField; // Name of field

        public string Caption; // column header caption
        public string Format; // date or numeric format string

        public string Width;

        public ColumnType2 Type;
        public Align2 Align;

        public BaseColumnCommon()
        {

        }

        
        /// <summary>
        /// Matching is case-insensitive through ToLower, and any unrecognised text maps to NotSet,
        /// just as the empty string does. A null argument throws on the ToLower call.
        /// </summary>
        public static Align2 GetAlignFromString(string align)
        {
            switch (align.ToLower())
            {
                case "": return Align2.NotSet; 
                case "left": return Align2.Left;
                case "center": return Align2.Center;
                case "right": return Align2.Right;
                case "justify": return Align2.Justify;
            }
            return Align2.NotSet;
        }

       
        public static ColumnType2 GetColumnTypeFromString(string type)
        {
            return BaseColumnCommon2.GetColumnTypeFromString(type);
        }

        /// <summary>
        /// Inverse of GetAlignFromString. NotSet and any value outside the five cases give "", so
        /// Align2.Center becomes "center" and reads back as Center.
        /// </summary>
        public static string GetStringFromAlign(Align2 align)
        {
            switch (align)
            {
                case Align2.NotSet: return "";
                case Align2.Left: return "left";
                case Align2.Center: return "center";
                case Align2.Right: return "right";
                case Align2.Justify: return "justify";
            }
            return "";
        }

        public static string GetStringFromColumnType(ColumnType2 type)
        {
            return BaseColumnCommon2.GetStringFromColumnType(type);
        }

        /// <summary>
        /// Keywords are matched case-sensitively. With the invariant culture, for example,
        /// "datetime" yields "MM/dd/yyyy HH:mm", while a custom pattern such as "0.00" comes back
        /// unchanged. A null Format falls to the default branch and returns null.
        /// </summary>
        public string GetColumnFormat(System.Globalization.DateTimeFormatInfo dateTimeFormatInfo)
        {
            switch (Format)
            {
                case "":
                    return "";
                case "system":
                    return dateTimeFormatInfo.ShortDatePattern;
                case "datelong":
                    return dateTimeFormatInfo.LongDatePattern;
                case "timeshort":
                    return dateTimeFormatInfo.ShortTimePattern;
                case "timelong":
                    return dateTimeFormatInfo.LongTimePattern;
                case "datetimelong":
                    return dateTimeFormatInfo.FullDateTimePattern;
                case "datetime":
                    return dateTimeFormatInfo.ShortDatePattern + " " + dateTimeFormatInfo.ShortTimePattern;
                default:
                    return Format;
            }
        }

    }
}
