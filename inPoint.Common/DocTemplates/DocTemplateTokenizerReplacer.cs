/*
 * Expands the tokens of an old-style template value into text. ReplacePlaceholders returns the
 * value unchanged when it has no brace. Otherwise it fetches the target element and its format
 * from the backend only when needed, then walks the regex matches. Literal text between matches is
 * copied as is, and each token is resolved through Resolve. Resolve reads scope, element, document
 * or attachments, and Format turns each value into text in the current culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Nornenia.Unify.Common;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// Replaces the tokens of old-style template values (placeholder values, target document
    /// names). A token is written <c>{Name}</c> or <c>{Name:format}</c>; <c>{{</c> and <c>}}</c>
    /// stand for literal braces. Known names (case-insensitive):
    /// DocumentName (the scope's target document name), UserName (the backend's current user),
    /// Date / Now (today / the current time, format default "d" / "g"), AutoId (the scope's
    /// auto-id number), Attachments (the attachment file names, joined with ", "),
    /// Element.&lt;CommonName&gt; (a field of the target element, read with the scope's element format)
    /// and Document.&lt;CommonName&gt; (a field of the archived document). An unknown name or a field
    /// without a value gives an empty text; a Element./Document. token whose source is missing too.
    /// </summary>
    public partial class DocTemplateTokenizerReplacer : IDocTemplateTokenizerReplacer
    {
        /// <summary>
        /// Escaped braces come first as alternatives, so "{{x}}" gives "{x}". A token name starts
        /// with a letter or underscore and may hold dots, and the format may hold any character but
        /// braces. A lone brace or something like "{ 1}" never matches and stays in the output
        /// literally.
        /// </summary>
        private static readonly Regex TokenPattern = new Regex(@"\{\{|\}\}|\{(?<name>[A-Za-z_][\w.]*)(:(?<format>[^{}]*))?\}", RegexOptions.Compiled);

        private readonly IDocTemplateTokenizerReplacerBackend backend;

        public DocTemplateTokenizerReplacer(IDocTemplateTokenizerReplacerBackend backend)
        {
            if (backend == null) throw new ArgumentNullException(nameof(backend));
            this.backend = backend;
        }

        public async Task<string> ReplacePlaceholders(string value, ReplacePlaceholdersScope scope, DocTemplate template = null,
            HierarchyDocument archivedDocument = null, string[] attachmentFileNames = null)
        {
            // Null, empty and brace-free values skip all backend calls.
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { '{', '}' }) < 0)
            {
                return value;
            }

            HierarchyElement element = null;
            // The element is fetched only when some "{Element." token appears and the scope names
            // a target element. Otherwise element stays null, and every Element. token resolves to
            // an empty text.
            bool needsElement = value.IndexOf("{Element.", StringComparison.OrdinalIgnoreCase) >= 0;
            if (needsElement && !string.IsNullOrEmpty(scope?.TargetElementItemUri))
            {
                element = await backend.fetchHierarchyElement(scope.TargetElementItemUri).ConfigureAwait(false);
            }
            ElementFormat format = scope?.TargetElementFormat;
            // The scope's own format wins, and the backend is asked only on the same condition as
            // the element. Document. tokens also look their field up in this format, so without an
            // Element. token they need scope.TargetElementFormat.
            if (format == null && needsElement && !string.IsNullOrEmpty(scope?.TargetElementItemUri))
            {
                format = await backend.fetchElementFormat(scope.TargetElementItemUri).ConfigureAwait(false);
            }

            var sb = new StringBuilder();
            int last = 0;
            foreach (Match m in TokenPattern.Matches(value))
            {
                // Copies the text between the previous match and this one; last then points past
                // this match, and the tail after the final match is appended after the loop.
                sb.Append(value, last, m.Index - last);
                last = m.Index + m.Length;
                if (m.Value == "{{") { sb.Append('{'); continue; }
                if (m.Value == "}}") { sb.Append('}'); continue; }
                // "{Date:yyyy}" gives name "Date" and format "yyyy", while "{Date}" gives a null
                // format, so the default applies.
                string format2 = m.Groups["format"].Success ? m.Groups["format"].Value : null;
                sb.Append(Resolve(m.Groups["name"].Value, format2, scope, element, format, archivedDocument, attachmentFileNames));
            }
            sb.Append(value, last, value.Length - last);
            return sb.ToString();
        }

        private string Resolve(string name, string format, ReplacePlaceholdersScope scope, HierarchyElement element, ElementFormat elementFormat,
            HierarchyDocument document, string[] attachments)
        {
            if (name.StartsWith("Element.", StringComparison.OrdinalIgnoreCase))
            {
                string commonName = name.Substring("Element.".Length);
                ElementFieldViewSettings s = elementFormat?.ElementFieldViewSettings?.FirstOrDefault(f => string.Equals(f.CommonName, commonName, StringComparison.OrdinalIgnoreCase));
                // The common name is matched to a field through the view settings, ignoring case;
                // the element is then indexed by that field.
                return element == null || s == null ? string.Empty : Format(element[s.Field], format);
            }
            if (name.StartsWith("Document.", StringComparison.OrdinalIgnoreCase))
            {
                string commonName = name.Substring("Document.".Length);
                DocumentFieldViewSettings s = elementFormat?.DocumentFieldViewSettings?.FirstOrDefault(f => string.Equals(f.CommonName, commonName, StringComparison.OrdinalIgnoreCase));
                return document == null || s == null ? string.Empty : Format(document[s.Field], format);
            }
            // Non-prefixed names are compared in lower case, so "{USERNAME}" and "{userName}" both
            // resolve.
            switch (name.ToLowerInvariant())
            {
                case "documentname":
                    return scope?.TargetDocumentName ?? string.Empty;
                case "username":
                    return backend.CurrentUserDisplayName ?? string.Empty;
                case "date":
                    return DateTime.Today.ToString(string.IsNullOrEmpty(format) ? "d" : format, CultureInfo.CurrentCulture);
                case "now":
                    return DateTime.Now.ToString(string.IsNullOrEmpty(format) ? "g" : format, CultureInfo.CurrentCulture);
                case "autoid":
                    return scope?.AutoIdGenerator != null && scope.AutoIdGenerator.HasValue ? Format(scope.AutoIdGenerator.NumberExtraField.Value, format) : string.Empty;
                case "attachments":
                    return attachments == null ? string.Empty : string.Join(", ", attachments.Where(a => !string.IsNullOrEmpty(a)));
                default:
                    return string.Empty;
            }
        }

        private static string Format(object value, string format)
        {
            if (value == null || value is DBNull) return string.Empty;
            // A format is applied only to IFormattable values such as numbers and dates; any other
            // value is converted without it.
            if (!string.IsNullOrEmpty(format) && value is IFormattable f) return f.ToString(format, CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}
