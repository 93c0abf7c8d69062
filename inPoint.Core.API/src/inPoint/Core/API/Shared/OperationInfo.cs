/*
 * Wraps a patch operation's op, path and value, normalizing the path to begin with a slash and
 * lazily deriving its segments and parent path on first access.
 */
using inPoint.Utils;

using System;
using System.Linq;

namespace inPoint.Core.API.Shared {
    public class OperationInfo {
        private readonly string _op;
        private readonly string _path;
        private readonly object _value;

        private readonly Lazy<string> _parentPathGetter;
        private readonly Lazy<string[]> _pathArrayGetter;

        public OperationInfo(string op, string path, object value) {
            var pathTemp = NormalizePath(path);
            _op = op;
            _path = "/" + pathTemp;
            _value = value;
            // Segments are split from the normalized path and each is trimmed; an empty or null
            // path gives one empty segment.
            _pathArrayGetter = new Lazy<string[]>(() => pathTemp.Split('/').Select(t => t.Trim()).ToArray());
            _parentPathGetter =
                new Lazy<string>(() => "/" + PathArray.Reverse().Skip(1).Reverse().JoinNotNull("/"));
        }

        public string Op => _op;
        public string Path => _path;
        public string ParentPath => _parentPathGetter.Value;
        public object Value => _value;

        public string[] PathArray => _pathArrayGetter.Value;

        /// <summary>
        /// Trims, removes one leading slash, then trims again: "  / a/b " becomes "a/b", which the
        /// constructor stores as Path "/a/b".
        /// </summary>
        private static string NormalizePath(string path) {
            var result = (path ?? "").Trim();
            if (result.StartsWith("/", StringComparison.InvariantCulture)) result = result.Substring(1).Trim();

            return result;
        }
    }
}
