using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace InPoint.CorePlugin
{
    /// <summary>
    /// Evaluator of the short expressions of old-style templates (TargetDocumentName), as the
    /// client core plug-in of a version and tenant runs them. A variable is written {name}
    /// (name case-insensitive); {{ and }} stand for literal braces; all other text stays as is.
    /// </summary>
    public partial class Script
    {
        private static readonly Regex Token = new Regex(@"\{\{|\}\}|\{(?<name>[^{}]+)\}", RegexOptions.Compiled);

        public Script(string pluginVersion, int tenantId)
        {
            PluginVersion = pluginVersion;
            TenantId = tenantId;
        }

        public string PluginVersion { get; private set; }
        public int TenantId { get; private set; }

        /// <summary>
        /// The expression with its variables replaced by their values, without any further
        /// conversion. An unknown variable fails (ArgumentException naming it).
        /// </summary>
        public string EvaluateAsIs(string expression, IDictionary<string, string> variables)
        {
            if (expression == null)
            {
                return null;
            }
            var lookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (variables != null)
            {
                foreach (var pair in variables)
                {
                    lookup[pair.Key] = pair.Value;
                }
            }
            return Token.Replace(expression, m =>
            {
                if (m.Value == "{{") return "{";
                if (m.Value == "}}") return "}";
                string name = m.Groups["name"].Value.Trim();
                string value;
                if (!lookup.TryGetValue(name, out value))
                {
                    throw new ArgumentException("unknown variable '" + name + "' in expression " + expression, nameof(expression));
                }
                return value ?? string.Empty;
            });
        }
    }
}
