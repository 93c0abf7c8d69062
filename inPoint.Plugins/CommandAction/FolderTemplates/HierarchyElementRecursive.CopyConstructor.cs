/*
 * Builds a template folder from an existing hierarchy element. It copies every public, readable
 * and writable, non-indexed instance property of HierarchyElement by reflection, then sets the
 * given ACL choice, rights and rules.
 */
using System.Collections.Generic;
using System.Reflection;
using Nornenia.Security;
using Nornenia.Unify.Common;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    public partial class HierarchyElementRecursive
    {
        /// <summary>
        /// A copy of <paramref name="element"/>'s values (its public read/write properties) with the
        /// given security; <paramref name="copyExtraFields"/> copies its extra fields too (the web API's
        /// template conversion, HierarchyElementRecursivUtils).
        /// </summary>
        public HierarchyElementRecursive(HierarchyElement element, bool defaultAcl, List<AssignedRights> rights, List<HierarchyElementRule> rules, bool copyExtraFields)
        {
            if (element != null)
            {
                foreach (PropertyInfo property in typeof(HierarchyElement).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Indexers need index arguments, and read-only or write-only properties cannot
                    // be copied, so they are skipped.
                    if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length != 0)
                        continue;
                    // Left out of the loop so that the copy does not share the element's
                    // dictionary; it is set below.
                    if (property.Name == nameof(ExtraFields))
                        continue;
                    property.SetValue(this, property.GetValue(element));
                }
                // A new dictionary holding the element's entries, so later changes to one do not
                // affect the other; empty when not requested or when the element has none.
                ExtraFields = copyExtraFields && element.ExtraFields != null
                    ? new Dictionary<ElementField, HierarchyItemExtraField>(element.ExtraFields)
                    : new Dictionary<ElementField, HierarchyItemExtraField>();
            }
            // These security values are set even when element is null.
            DefaultAcl = defaultAcl;
            Rights = rights;
            Rules = rules;
        }
    }
}
