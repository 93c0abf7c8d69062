using System;
using System.Collections.Generic;

namespace workplace
{
    /// <summary>
    /// The descriptor ids from the tree root down to a node; the module that owns the last id
    /// answers for the node's kids.
    /// </summary>
    [Serializable]
    public partial class NodePath
    {
        public const char Separator = '/';

        public NodePath()
        {
            descids = new List<string>();
        }

        public NodePath(params string[] descids)
        {
            this.descids = new List<string>(descids ?? new string[0]);
        }

        /// <summary>Parses a path written as descriptor ids joined by '/'.</summary>
        public static NodePath Parse(string path)
        {
            return new NodePath(string.IsNullOrEmpty(path) ? new string[0] : path.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries));
        }

        public List<string> descids;

        /// <summary>The id of the node itself (the last one), or "" for an empty path.</summary>
        public string lastdescid()
        {
            return descids.Count == 0 ? "" : descids[descids.Count - 1];
        }

        public override string ToString()
        {
            return string.Join(Separator.ToString(), descids);
        }
    }
}
