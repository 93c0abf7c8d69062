using System;

namespace workplace
{
    /// <summary>
    /// What a node of the workplace navigation tree shows: its descriptor id (the id the module
    /// answers getkids for), caption, the path or url it opens, and an optional icon.
    /// </summary>
    [Serializable]
    public partial class UserNodeData
    {
        public UserNodeData()
        {
        }

        public UserNodeData(string descid, string caption, string path) : this(descid, caption, path, null)
        {
        }

        public UserNodeData(string descid, string caption, string path, string icon)
        {
            this.descid = descid;
            this.caption = caption;
            this.path = path;
            this.icon = icon;
        }

        public string descid;
        public string caption;
        public string path;
        public string icon;
    }
}
