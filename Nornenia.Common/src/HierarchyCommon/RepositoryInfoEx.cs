/*
 * Carries a data-contract description of one repository for search: its ID, table, first primary
 * key and type, plus one full-text property entry per repository field. GetRepositoryInfoEx builds
 * it from a Repository and can nest one child repository description, which is always marked
 * recursive.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.Serialization;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.FTSearch.API;

namespace HierarchyCommon
{
    [DataContract, DebuggerDisplay("RepositoryId={RepositoryId} FullTableName={FullTableName}")]
    public class RepositoryInfoEx
    {
        public RepositoryInfoEx()
        {
            // DataContractSerializer does not run this constructor, so after deserialization the
            // list is whatever the stream held.
            FtPropertyInfos = new List<FtPropertyInfo>();
        }

        [DataMember]
        public int RepositoryId { get; set; }

        /// <summary>
        /// should we search recursive using full path. advice: don't use it in case you know what you is searching for (ids exist)
        /// </summary>
        [DataMember]
        public bool Recursive { get; set; }

        [DataMember]
        public bool IsMail { get; set; }

        [DataMember]
        public RepositoryInfoEx ChildRecursiveRepository { get; set; }

        [DataMember]
        public string FullTableName { get; set; }
        [DataMember]
        public string PrimaryKey { get; set; }
        [DataMember]
        public DbType PrimaryKeyDbType { get; set; }

        [DataMember]
        public RepositoryObjectType RepositoryObjectType { get; set; }

        /// <summary>
        /// this members are used for FT search only
        /// </summary>
        [DataMember]
        public List<FtPropertyInfo> FtPropertyInfos { get; set; }

        /// <summary>
        /// The repository must have a first primary key, since its ColumnName and DbType are read
        /// directly. The child is built by a recursive call with recursive true and no further
        /// child, so nesting from this method is at most one level deep.
        /// </summary>
        public static RepositoryInfoEx GetRepositoryInfoEx(Repository repository, bool recursive, Repository childRecursiveRepository = null)
        {
            var rep = new RepositoryInfoEx
            {
                RepositoryId = repository.repositoryID,
                FullTableName = repository.fullTableName,
                PrimaryKey = repository.FirstPrimaryKey.ColumnName,
                PrimaryKeyDbType = repository.FirstPrimaryKey.DbType,
                RepositoryObjectType = repository.repositoryObjectType,
                ChildRecursiveRepository = childRecursiveRepository != null ? GetRepositoryInfoEx(childRecursiveRepository, true) : null,
                Recursive = recursive,
            };

            foreach (var field in repository.repositoryFieldList)
            {
                // Each field keeps its column name and its tokenize and full-text exclusion flags;
                // the data type is left at FtDataType's default value.
                rep.FtPropertyInfos.Add(new FtPropertyInfo(field.ColumnName, field.Tokenize, field.ExcludeFromFT, default(FtDataType)));
            }

            return rep;
        }
    }
}
