/*
 * Maps numeric right ids to element and document permission flags. PermissionManager supplies a
 * PermissionDescriptionDictionary through ServerContext.GetOrAdd, passing a fixed key, the loader
 * DataAccess.GetPermissionDescriptions and the configuration given to its constructor.
 * ConvertRightIdsToPermissions turns each id into a pair of category and action strings. It then
 * sets each flag by checking whether one exact pair is among them.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using log4net;
using Messages;

namespace Nornenia.Unify.WCF
{
    public partial class PermissionManager : workplace.AccessControlModule.PermissionManager
    {
        /// <summary>
        /// This configuration is handed to GetOrAdd together with the loader each time
        /// PermissionDescriptions is read.
        /// </summary>
        private UnifyWcfConfiguration DatabaseContext;
        /// <summary>
        /// Every read of PermissionDescriptions passes this same key to GetOrAdd.
        /// </summary>
        private const string PermissionDescriptionsCacheKey = "unifyPermissionDescriptions";

        public PermissionManager(workplace.AccessControlModule.PermissionManagerDataAccess permissionManagerDataAccess, UnifyWcfConfiguration config) : base(permissionManagerDataAccess)
        {
            DatabaseContext = config;
        }

        public PermissionDescriptionDictionary PermissionDescriptions
        {
            get
            {
                return ServerContext.GetOrAdd(PermissionDescriptionsCacheKey, DataAccess.GetPermissionDescriptions, DatabaseContext);
            }
        }
    }

    public class PermissionDescriptionDictionary
    {
        /// <summary>
        /// Maps a right id to a pair of category and action strings; every flag test compares both
        /// strings.
        /// </summary>
        Dictionary<Int32, Tuple<string, string>> _descriptions;

        

        public PermissionDescriptionDictionary()
        {
            _descriptions = new Dictionary<int, Tuple<string, string>>();
        }

        /// <summary>
        /// Keeps the caller's dictionary itself rather than a copy, so later changes to it show up
        /// in lookups.
        /// </summary>
        public PermissionDescriptionDictionary(Dictionary<int, Tuple<string, string>> descriptions)
        {
            _descriptions = descriptions;
        }

        /// <summary>
        /// Collects the pair for each id and then assigns all seven flags explicitly, so an empty
        /// list yields all false and duplicate ids change nothing. An id with no entry throws
        /// KeyNotFoundException, and a null list throws before any flag is set.
        /// </summary>
        public Tuple<Common.ElementAllowedActions, Common.DocumentAllowedActions> ConvertRightIdsToPermissions(List<int> rightIds)
        {
            var elementAllowedActions = new Common.ElementAllowedActions();
            var documentAllowedActions = new Common.DocumentAllowedActions();

            var permissionType = new Tuple<Common.ElementAllowedActions, Common.DocumentAllowedActions>(elementAllowedActions, documentAllowedActions);

            var permissionDescriptions = new List<Tuple<string, string>>();

            foreach (var rightId in rightIds)
            {
                permissionDescriptions.Add(_descriptions[rightId]);
            }
            // Child document create and delete go on the element object (Item1) and are judged by
            // HIERAR_FOLDERS pairs; only document read and modify use DOC_DESK_FOLDERS pairs.
            permissionType.Item1.CreateNewChildDocumentIsAllowed = PermissionCreateNewChildDocumentIsAllowed(permissionDescriptions);
            permissionType.Item1.CreateNewChildElementIsAllowed = PermissionCreateNewChildElementIsAllowed(permissionDescriptions);
            permissionType.Item1.DeleteChildDocumentsIsAllowed = PermissionDeleteChildDocumentsIsAllowed(permissionDescriptions);
            permissionType.Item1.DeleteChildElementsIsAllowed = PermissionDeleteChildElementsIsAllowed(permissionDescriptions);
            permissionType.Item1.ReadIsAllowed = PermissionReadElementIsAllowed(permissionDescriptions);
            permissionType.Item2.ReadIsAllowed = PermissionReadDocumentIsAllowed(permissionDescriptions);
            permissionType.Item2.ModifyDocumentIsAllowed = PermissionModifyDocumentIsAllowed(permissionDescriptions);

            return permissionType;
        }

        /// <summary>
        /// Tuple equality compares its components with ordinary string equality, so a new Tuple
        /// matches a listed pair only when both strings agree exactly, case included.
        /// </summary>
        private static bool PermissionReadElementIsAllowed(List<Tuple<string, string>> permissionDescriptions)
        {
            return permissionDescriptions.Contains(new Tuple<string, string>("HIERAR_FOLDERS_PERM_CPERM", "HIERAR_FOLDERS_READ"));
        }

        private static bool PermissionModifyDocumentIsAllowed(List<Tuple<string, string>> permissionDescriptions)
        {
            return permissionDescriptions.Contains(new Tuple<string, string>("DOC_DESK_FOLDERS_PERM_CPERM", "DOC_DESK_FOLDERS_MODIFY_DOCUMENTS")); 
        }

        private static bool PermissionCreateNewChildDocumentIsAllowed(List<Tuple<string, string>> permissionDescriptions)
        {
            return permissionDescriptions.Contains(new Tuple<string, string>("HIERAR_FOLDERS_PERM_CPERM", "HIERAR_FOLDERS_CHILD_DOC_CREATE"));
        }
        private static bool PermissionCreateNewChildElementIsAllowed(List<Tuple<string, string>> permissionDescriptions)
        {
            return permissionDescriptions.Contains(new Tuple<string, string>("HIERAR_FOLDERS_PERM_CPERM", "HIERAR_FOLDERS_CHILD_FOLDER_CREATE"));
        }
        private static bool PermissionDeleteChildDocumentsIsAllowed(List<Tuple<string, string>> permissionDescriptions)
        {
            return permissionDescriptions.Contains(new Tuple<string, string>("HIERAR_FOLDERS_PERM_CPERM", "HIERAR_FOLDERS_CHILD_DOC_DELETE"));
        }
        private static bool PermissionDeleteChildElementsIsAllowed(List<Tuple<string, string>> permissionDescriptions)
        {
            return permissionDescriptions.Contains(new Tuple<string, string>("HIERAR_FOLDERS_PERM_CPERM", "HIERAR_FOLDERS_CHILD_FOLDER_DELETE"));
        }
        /// <summary>
        /// Uses the same exact-pair test as the other checks, written as an if/else.
        /// </summary>
        private static bool PermissionReadDocumentIsAllowed(List<Tuple<string, string>> permissionDescriptions)
        {
            if (permissionDescriptions.Contains(new Tuple<string, string>("DOC_DESK_FOLDERS_PERM_CPERM", "DOC_DESK_FOLDERS_READ")))
            {
                return true;
            }
            else
            {
                return false; 
            }
        }
    }
}
