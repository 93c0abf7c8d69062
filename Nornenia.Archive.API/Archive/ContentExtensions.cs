using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Archive
{
    /// <summary>
    /// Look-ups over a content's extensions and values, usable with every IContent.
    /// </summary>
    public static partial class ContentExtensions
    {
        /// <summary>The first extension of the given type, or null when the content has none.</summary>
        public static IExtension FindExtByType(this IContent content, ExtensionType extType)
        {
            IList<IExtension> extensions = content.Extensions;
            return extensions == null ? null : extensions.FirstOrDefault(e => e != null && e.ExType == extType);
        }

        /// <summary>
        /// A value of the content: one of its own properties (ConId, Creator, CreationDate, Version,
        /// LastModifiedDate, LastModifiedUser, LastModifiedMachine, Order, OcrReference, FileName, FileSize;
        /// names compared ignoring case) or else its index field of that name. Missing or empty values
        /// give <paramref name="defValue"/>.
        /// </summary>
        public static T GetValue<T>(this IContent content, string name, T defValue)
        {
            object own;
            if (TryGetOwnValue(content, name, out own))
            {
                return own == null ? defValue : DescValues.ConvertTo<T>(own);
            }
            return DescValues.Get(content.UserProps, name, defValue);
        }

        public static T GetValue<T>(this IContent content, string name)
        {
            return content.GetValue(name, default(T));
        }

        private static bool TryGetOwnValue(IContent content, string name, out object value)
        {
            switch ((name ?? string.Empty).ToUpperInvariant())
            {
                case "CONID": value = content.ConId; return true;
                case "CREATOR": value = content.Creator; return true;
                case "CREATIONDATE": value = content.CreationDate; return true;
                case "VERSION": value = content.Version; return true;
                case "LASTMODIFIEDDATE": value = content.LastModifiedDate; return true;
                case "LASTMODIFIEDUSER": value = content.LastModifiedUser; return true;
                case "LASTMODIFIEDMACHINE": value = content.LastModifiedMachine; return true;
                case "ORDER": value = content.Order; return true;
                case "OCRREFERENCE": value = content.OcrReference; return true;
                case "FILENAME": value = content.File == null ? null : content.File.Name; return true;
                case "FILESIZE": value = content.File == null ? (object)null : content.File.Size; return true;
                default: value = null; return false;
            }
        }
    }
}
