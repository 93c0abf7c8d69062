/*
 * Looks up a MIME type for a file name extension in a fixed table built when the class is first
 * used. MimeTypeForExtension strips surrounding whitespace and leading dots before the lookup, and
 * the table compares keys ordinally ignoring case, so the input's case and dot make no difference.
 */
using System;
using System.Collections.Generic;

namespace Nornenia.MimeTypes
{
    /// <summary>
    /// Maps a file name extension to its MIME type. The extension may be given with or without its
    /// leading dot and in any case (".PDF", "pdf"); an unknown, empty or null extension gives
    /// application/octet-stream.
    /// </summary>
    public static partial class MimeTypeMapping
    {
        /// <summary>
        /// Returned for null, empty, whitespace-only and unlisted extensions, so the method never
        /// returns null.
        /// </summary>
        public const string DefaultMimeType = "application/octet-stream";

        /// <summary>
        /// Keys are stored without a dot; several extensions share one type, for example jpg and
        /// jpeg both give image/jpeg, and htm and html both give text/html.
        /// </summary>
        private static readonly Dictionary<string, string> Mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "txt", "text/plain" },
            { "log", "text/plain" },
            { "csv", "text/csv" },
            { "htm", "text/html" },
            { "html", "text/html" },
            { "css", "text/css" },
            { "xml", "text/xml" },
            { "rtf", "application/rtf" },
            { "ics", "text/calendar" },
            { "json", "application/json" },
            { "js", "application/javascript" },
            { "pdf", "application/pdf" },
            { "doc", "application/msword" },
            { "dot", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "dotx", "application/vnd.openxmlformats-officedocument.wordprocessingml.template" },
            { "xls", "application/vnd.ms-excel" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" },
            { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "odt", "application/vnd.oasis.opendocument.text" },
            { "ods", "application/vnd.oasis.opendocument.spreadsheet" },
            { "odp", "application/vnd.oasis.opendocument.presentation" },
            { "msg", "application/vnd.ms-outlook" },
            { "eml", "message/rfc822" },
            { "zip", "application/zip" },
            { "7z", "application/x-7z-compressed" },
            { "gz", "application/gzip" },
            { "tar", "application/x-tar" },
            { "jpg", "image/jpeg" },
            { "jpeg", "image/jpeg" },
            { "png", "image/png" },
            { "gif", "image/gif" },
            { "bmp", "image/bmp" },
            { "tif", "image/tiff" },
            { "tiff", "image/tiff" },
            { "svg", "image/svg+xml" },
            { "mp3", "audio/mpeg" },
            { "wav", "audio/wav" },
            { "mp4", "video/mp4" },
            { "avi", "video/x-msvideo" },
        };

        public static string MimeTypeForExtension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return DefaultMimeType;
            }
            // Trim runs before TrimStart, so " .PDF" becomes "PDF" and finds the pdf key. Every
            // leading dot goes, so "..txt" also gives text/plain, and a lone "." becomes an empty
            // key that gives the default. A whole file name such as "report.pdf" is not split and
            // also gives the default.
            string key = extension.Trim().TrimStart('.');
            string mimeType;
            return Mappings.TryGetValue(key, out mimeType) ? mimeType : DefaultMimeType;
        }
    }
}
