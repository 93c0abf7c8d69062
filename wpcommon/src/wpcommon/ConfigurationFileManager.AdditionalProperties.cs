using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace wpcommon
{
    public partial class ConfigurationFileManager
    {
        /// <summary>
        /// Names of the additional document properties of the installation (app setting
        /// "AdditionalProperties", names separated by ',' or ';'); null when not configured.
        /// The WCF service (DocumentMove) lets a new description replace them.
        /// </summary>
        public static List<string> AdditionalProperties
        {
            get
            {
                string value = ConfigurationManager.AppSettings["AdditionalProperties"];
                if (string.IsNullOrWhiteSpace(value))
                {
                    return null;
                }
                return value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            }
        }
    }
}
