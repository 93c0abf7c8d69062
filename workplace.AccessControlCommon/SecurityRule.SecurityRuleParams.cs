using System.Collections.Generic;

namespace workplace.AccessControlCommon
{
    public partial class SecurityRule
    {
        /// <summary>The rule's conditions (same list as <see cref="Params"/>), as the folder-template job (CreateFromTemplateWorker) names them.</summary>
        public List<SecurityRuleParam> SecurityRuleParams
        {
            get { return Params; }
            set { Params = value; }
        }
    }
}
