namespace inPoint.Core.Config
{
    /// <summary>
    /// Holds general settings; of its setters, only the one for configFile transforms its value,
    /// and the rest store what they are given.
    /// </summary>
    public class GeneralConfig
    {
        private string _BaseName;

        /// <summary>
        /// Defaults to Common.Utils.AssemblyDirectory with "/hostsettings.json" appended; this
        /// default is not passed through Path.GetFullPath as assigned values are.
        /// </summary>
        private string configFilePath = Common.Utils.AssemblyDirectory + "/hostsettings.json";

        private bool enableWcfValue;

        /// <summary>
        /// Starts as an empty list, so readers get no null unless the setter assigns one.
        /// </summary>
        private System.Collections.Generic.List<StaticRouteConfig> staticRoutesValue = new System.Collections.Generic.List<StaticRouteConfig>();

        public string BaseName
        {
            get
            {
                return _BaseName;
            }
            set
            {
                _BaseName = value;
            }
        }

        public string configFile
        {
            get
            {
                return configFilePath;
            }
            set
            {
                // Relative paths resolve against the current working directory, e.g. "conf/a.json"
                // with working directory "/app" becomes "/app/conf/a.json"; null or empty input
                // makes GetFullPath throw.
                configFilePath = System.IO.Path.GetFullPath(value);
            }
        }

        public bool enableLegacyWcf
        {
            get
            {
                return enableWcfValue;
            }
            set
            {
                enableWcfValue = value;
            }
        }

        public System.Collections.Generic.List<StaticRouteConfig> staticRoutes
        {
            get
            {
                return staticRoutesValue;
            }
            set
            {
                // Stores the caller's list reference, so later changes to that list show here.
                staticRoutesValue = value;
            }
        }
    }

    /// <summary>
    /// Stores one static route's settings without validating them.
    /// </summary>
    public class StaticRouteConfig
    {
        private string requestPathValue;

        private string localPathValue;

        private bool enableDirectoryBrowsingValue;

        public string RequestPath
        {
            get
            {
                return requestPathValue;
            }
            set
            {
                requestPathValue = value;
            }
        }

        public string LocalPath
        {
            get
            {
                return localPathValue;
            }
            set
            {
                localPathValue = value;
            }
        }

        public bool enableDirectoryBrowsing
        {
            get
            {
                return enableDirectoryBrowsingValue;
            }
            set
            {
                enableDirectoryBrowsingValue = value;
            }
        }
    }
}
