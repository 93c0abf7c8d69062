/*
 * A serializable collection of Repository entries keyed by repository id. Lookups by id or by name
 * throw RepositoryNotFoundException rather than returning null, and ExportableComponents lists the
 * component types this collection exports.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.Loader;
using Nornenia.API.Loader;

namespace HierarchyModule
{
    [Serializable]
    public class RepositoryEntries : ComponentDictionary<HierarchyCommon.Repository>, IComponentList
    {
        /// <summary>
        /// Deserialization constructor; the base dictionary restores the entries from the stream.
        /// </summary>
        public RepositoryEntries(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public RepositoryEntries()
        {
        }

        public bool Contains(int repositoryID)

        {
            return ContainsKey(repositoryID);
        }

        public HierarchyCommon.Repository this[string repositoryName]
        {
            get
            {


                // A linear scan returning the first entry whose name is equal under ordinal,
                // case-sensitive string equality; with duplicate names, enumeration order decides
                // which entry is returned.
                foreach (KeyValuePair<int, HierarchyCommon.Repository> kvp in this)
                {
                    if (kvp.Value.repositoryName == repositoryName)
                    {
                      
                        return kvp.Value;
                    }
                }

                throw new RepositoryNotFoundException("Repository '" + repositoryName + "' has not yet been added to object");
            }
        }

        public HierarchyCommon.Repository this[int repositoryId]
        {
            get
            {
                // Checks the key first so that a missing id raises RepositoryNotFoundException.
                if (ContainsKey(repositoryId))
                {
                    return base[repositoryId];
                }

                throw new RepositoryNotFoundException($"Repository with Id '{repositoryId}' has not yet been added to object");
            }
        }

        /// <summary>
        /// Uses the runtime type, so a subclass reports its own full name.
        /// </summary>
        public string Name => GetType().FullName;

        public List<IComponent> ExportableComponents()
        {
            // Each call builds a new list holding one new, empty Repository and one new, empty
            // RepositoryField.
            return new List<IComponent>
                   {
                       new HierarchyCommon.Repository(), new HierarchyCommon.RepositoryField()
                   };
        }






    }
}
