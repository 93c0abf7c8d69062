/*
 * Translates folder access rights between three forms: the FolderRights enum, the right id carried
 * by a FolderAcl entry, and the boolean flags of a FolderItemRightList. FolderAcl keeps one
 * instance per folder right, each built from a right string for the Folder ACL object type on the
 * first read of its property and kept in a static field. Every id lookup tests the incoming id
 * against each instance's RightId in a fixed order and stops at the first match. The extension
 * methods set one flag from an ACL or a bare id, or split a whole flag list into allowed and
 * denied FolderRights. ReposistoryFieldAcl and ActionMenuAcl use the same build-on-first-read
 * pattern for their own object types.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Nornenia.API;
using Nornenia.Common.Extensions;

#endregion

namespace Nornenia.Security
{
    /// <summary>
    /// Extension methods on FolderItemRightList that read and write its flags through the FolderAcl
    /// right ids.
    /// </summary>
    public static class FolderItemRightListExtensions
    {
        /// <summary>
        /// Compares the ACL's RightId with each of the eleven folder rights in turn and sets only
        /// the matching flag to the given value. An id that matches none leaves every flag
        /// unchanged. A null folderAcl throws a NullReferenceException on the RightId read. Reading
        /// each FolderAcl property here also builds that instance if it does not exist yet.
        /// </summary>
        public static void SetFolderItemRightFlag(this FolderItemRightList folderItemRightList, FolderAcl folderAcl, bool allowed)
        {
            if (folderAcl.RightId == FolderAcl.Create.RightId)
            {
                folderItemRightList.Create = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.Read.RightId)
            {
                folderItemRightList.Read = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.Modify.RightId)
            {
                // The Modify right maps to ModifyAllowed, and ChangePermissions further down maps
                // to ChangePermission, so the flag names do not all match the right names.
                folderItemRightList.ModifyAllowed = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.Delete.RightId)
            {
                folderItemRightList.DeleteAllowed = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.ChangePermissions.RightId)
            {
                folderItemRightList.ChangePermission = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.Export.RightId)
            {
                folderItemRightList.ExportAllowed = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.ChangeFormat.RightId)
            {
                folderItemRightList.ChangeFormatAllowed = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.SetReminder.RightId)
            {
                folderItemRightList.SetReminderAllowed = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.Share.RightId)
            {
                folderItemRightList.ShareAllowed = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.StartWorkflow.RightId)
            {
                folderItemRightList.StartWorkflowAllowed = allowed;
            }
            else if (folderAcl.RightId == FolderAcl.CreateExternalUser.RightId)
            {
                folderItemRightList.CreateExternalUserAllowed = allowed;
            }
        }

        /// <summary>
        /// Same mapping as the overload above, but for a bare right id. Both chains list all eleven
        /// rights separately, so a new right has to be added to each of them, to
        /// GetAllowedDeniedFolderRights, and to the FolderAcl lookups.
        /// </summary>
        public static void SetFolderItemRightFlag(this FolderItemRightList folderItemRightList, int rightId, bool allowed)
        {
            if (rightId == FolderAcl.Create.RightId)
            {
                folderItemRightList.Create = allowed;
            }
            else if (rightId == FolderAcl.Read.RightId)
            {
                folderItemRightList.Read = allowed;
            }
            else if (rightId == FolderAcl.Modify.RightId)
            {
                folderItemRightList.ModifyAllowed = allowed;
            }
            else if (rightId == FolderAcl.Delete.RightId)
            {
                folderItemRightList.DeleteAllowed = allowed;
            }
            else if (rightId == FolderAcl.ChangePermissions.RightId)
            {
                folderItemRightList.ChangePermission = allowed;
            }
            else if (rightId == FolderAcl.Export.RightId)
            {
                folderItemRightList.ExportAllowed = allowed;
            }
            else if (rightId == FolderAcl.ChangeFormat.RightId)
            {
                folderItemRightList.ChangeFormatAllowed = allowed;
            }
            else if (rightId == FolderAcl.SetReminder.RightId)
            {
                folderItemRightList.SetReminderAllowed = allowed;
            }
            else if (rightId == FolderAcl.Share.RightId)
            {
                folderItemRightList.ShareAllowed = allowed;
            }
            else if (rightId == FolderAcl.StartWorkflow.RightId)
            {
                folderItemRightList.StartWorkflowAllowed = allowed;
            }
            else if (rightId == FolderAcl.CreateExternalUser.RightId)
            {
                folderItemRightList.CreateExternalUserAllowed = allowed;
            }
        }

        /// <summary>
        /// Returns list of allowed and denied user FolderRights for the given folderItemRightList.
        /// </summary>
        public static void GetAllowedDeniedFolderRights(this FolderItemRightList folderItemRightList, out List<FolderRights> allowedList, out List<FolderRights> denyList)
        {
            // Both lists are created fresh on each call, and each of the eleven flags lands in
            // exactly one of them, so the two counts always add up to 11. For example, a list with
            // only Read and Export set gives allowed [Read, Export] and denied [Create, Modify,
            // Delete, ChangePermissions, ChangeFormat, SetReminder, StartWorkflow,
            // CreateExternalUser, Share].
            allowedList = new List<FolderRights>();
            denyList = new List<FolderRights>();

            if (folderItemRightList.Create)
            {
                allowedList.Add(FolderRights.Create);
            }
            else
            {
                denyList.Add(FolderRights.Create);
            }

            if (folderItemRightList.Read)
            {
                allowedList.Add(FolderRights.Read);
            }
            else
            {
                denyList.Add(FolderRights.Read);
            }

            if (folderItemRightList.ModifyAllowed)
            {
                allowedList.Add(FolderRights.Modify);
            }
            else
            {
                denyList.Add(FolderRights.Modify);
            }

            if (folderItemRightList.DeleteAllowed)
            {
                allowedList.Add(FolderRights.Delete);
            }
            else
            {
                denyList.Add(FolderRights.Delete);
            }

            if (folderItemRightList.ChangePermission)
            {
                allowedList.Add(FolderRights.ChangePermissions);
            }
            else
            {
                denyList.Add(FolderRights.ChangePermissions);
            }

            if (folderItemRightList.ExportAllowed)
            {
                allowedList.Add(FolderRights.Export);
            }
            else
            {
                denyList.Add(FolderRights.Export);
            }

            if (folderItemRightList.ChangeFormatAllowed)
            {
                allowedList.Add(FolderRights.ChangeFormat);
            }
            else
            {
                denyList.Add(FolderRights.ChangeFormat);
            }

            if (folderItemRightList.SetReminderAllowed)
            {
                allowedList.Add(FolderRights.SetReminder);
            }
            else
            {
                denyList.Add(FolderRights.SetReminder);
            }

            if (folderItemRightList.StartWorkflowAllowed)
            {
                allowedList.Add(FolderRights.StartWorkflow);
            }
            else
            {
                denyList.Add(FolderRights.StartWorkflow);
            }

            if (folderItemRightList.CreateExternalUserAllowed)
            {
                allowedList.Add(FolderRights.CreateExternalUser);
            }
            else
            {
                denyList.Add(FolderRights.CreateExternalUser);
            }

            // Share is tested after CreateExternalUser here, unlike in the setter chains, so it
            // always comes last in whichever list receives it.
            if (folderItemRightList.ShareAllowed)
            {
                allowedList.Add(FolderRights.Share);
            }
            else
            {
                denyList.Add(FolderRights.Share);
            }
        }
    }

    /// <summary>
    ///     Class representing an ACE (Access Control Element) for the FolderAcl (fo_acl) in the repository database.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [DataContract]
    public class FolderAcl : ObjectACL
    {
        /// <summary>
        /// Backing fields for the right properties further down. Each stays null until its property
        /// is first read, and then holds the instance that later reads return.
        /// </summary>
        private static FolderAcl Read_local;
        public static FolderAcl changePermissions;
        public static FolderAcl delete;
        public static FolderAcl export;
        public static FolderAcl changeFormat;
        public static FolderAcl share;
        public static FolderAcl startWorkflow;
        public static FolderAcl createExternalUser;
        public static FolderAcl setReminder;
        public static FolderAcl create;
        public static FolderAcl modify;

        /// <summary>
        ///     The FolderAcl constructor
        /// </summary>
        /// <param name="right">string containing the right</param>
        public FolderAcl(string right) : base(workplace.AccessControlCommon.AclObjectType.Folder, right)
        {
        }

        /// <summary>
        /// Returns the instance held by the matching right property, building it first if needed.
        /// Any value outside the eleven cases, such as an integer cast to FolderRights, falls
        /// through to the exception after the switch.
        /// </summary>
        public static FolderAcl GetFolderAcl(FolderRights folderRight)
        {
            switch (folderRight)
            {
                case FolderRights.Create:
                    return Create;
                case FolderRights.Modify:
                    return Modify;
                case FolderRights.Delete:
                    return Delete;
                case FolderRights.ChangePermissions:
                    return ChangePermissions;
                case FolderRights.Read:
                    return Read;
                case FolderRights.Export:
                    return Export;
                case FolderRights.ChangeFormat:
                    return ChangeFormat;
                case FolderRights.SetReminder:
                    return SetReminder;
                case FolderRights.Share:
                    return Share;
                case FolderRights.StartWorkflow:
                    return StartWorkflow;
                case FolderRights.CreateExternalUser:
                    return CreateExternalUser;
            }

            // Reached only when no case matched. The first resource string is passed as the
            // parameter name, and the formatted message carries the offending value.
            throw new ArgumentOutOfRangeException(Resources.Common.Resources.ArgRightMustBeOfSet, string.Format(Resources.CommonLib.Folder.ThisArgumentWasNotInIsValid, folderRight));
        }

        /// <summary>
        /// Builds a new list on every call, in the same order as the switch in GetFolderAcl.
        /// Reading the properties here builds any instance that does not exist yet.
        /// </summary>
        public static List<FolderAcl> GetAllFolderAcls()
        {
            return new List<FolderAcl>
            {
                Create,
                Modify,
                Delete,
                ChangePermissions,
                Read,
                Export,
                ChangeFormat,
                SetReminder,
                Share,
                StartWorkflow,
                CreateExternalUser
            };
        }

        /// <summary>
        /// Reverse of the id lookup in SetFolderItemRightFlag: returns the enum value of the first
        /// right whose RightId equals rightId. The tests run in the order Create, Modify, Delete,
        /// ChangePermissions, Read and so on, so if two rights ever shared an id, the earlier one
        /// would win.
        /// </summary>
        public static FolderRights GetFolderRights(int rightId)
        {
            if (rightId == Create.RightId)
            {
                return FolderRights.Create;
            }
            if (rightId == Modify.RightId)
            {
                return FolderRights.Modify;
            }
            if (rightId == Delete.RightId)
            {
                return FolderRights.Delete;
            }
            if (rightId == ChangePermissions.RightId)
            {
                return FolderRights.ChangePermissions;
            }
            if (rightId == Read.RightId)
            {
                return FolderRights.Read;
            }
            if (rightId == Export.RightId)
            {
                return FolderRights.Export;
            }
            if (rightId == ChangeFormat.RightId)
            {
                return FolderRights.ChangeFormat;
            }
            if (rightId == SetReminder.RightId)
            {
                return FolderRights.SetReminder;
            }
            if (rightId == Share.RightId)
            {
                return FolderRights.Share;
            }
            if (rightId == StartWorkflow.RightId)
            {
                return FolderRights.StartWorkflow;
            }
            if (rightId == CreateExternalUser.RightId)
            {
                return FolderRights.CreateExternalUser;
            }


            // An id that matches no folder right throws rather than returning a default value. The
            // message includes the id.
            throw new ArgumentOutOfRangeException(Resources.Common.Resources.ArgRightMustBeOfSet, string.Format(Resources.CommonLib.Folder.ThisArgumentWasNotInIsValid, rightId));
        }

        /// <summary>
        /// Each right property builds its FolderAcl from a right string on the first read, stores
        /// it in its backing field, and returns the stored one on later reads. Read, Delete, Create
        /// and Modify use the Common…Right strings; the others use GSTARSecurity strings.
        /// </summary>
        public static FolderAcl Read => Read_local ?? (Read_local = new FolderAcl(CommonReadRight));

        public static FolderAcl ChangePermissions => changePermissions ?? (changePermissions = new FolderAcl(GSTARSecurity.changepermissionsright));

        public static FolderAcl Delete => delete ?? (delete = new FolderAcl(CommonDeleteRight));

        public static FolderAcl Export => export ?? (export = new FolderAcl(GSTARSecurity.exportright));

        public static FolderAcl ChangeFormat => changeFormat ?? (changeFormat = new FolderAcl(GSTARSecurity.changeformatright));

        public static FolderAcl Share => share ?? (share = new FolderAcl(GSTARSecurity.shareright));

        public static FolderAcl StartWorkflow => startWorkflow ?? (startWorkflow = new FolderAcl(GSTARSecurity.startworkflowright));
        /// <summary>
        /// Unlike the other GSTARSecurity rights, this one uses the CreateExternalUser member
        /// rather than a lower-case …right name.
        /// </summary>
        public static FolderAcl CreateExternalUser => createExternalUser ?? (createExternalUser = new FolderAcl(GSTARSecurity.CreateExternalUser));

        public static FolderAcl SetReminder => setReminder ?? (setReminder = new FolderAcl(GSTARSecurity.setreminderright));

        public static FolderAcl Create => create ?? (create = new FolderAcl(CommonCreateRight));

        public static FolderAcl Modify => modify ?? (modify = new FolderAcl(CommonModifyRight));

        /// <summary>
        /// Adds no behaviour of its own; the result is whatever ObjectACL.ToString produces for
        /// this entry.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }

    /// <summary>
    ///     Implements the RepositoryField ACE for the repositoryfield_acl table
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ReposistoryFieldAcl : ObjectACL
    {
        /// <summary>
        /// Backing fields for the two repository field rights. Each is null until its property is
        /// first read.
        /// </summary>
        private static ReposistoryFieldAcl Read_local;
        public static ReposistoryFieldAcl update;

        /// <summary>
        /// Builds an entry for the RepositoryField ACL object type with the given right string.
        /// </summary>
        public ReposistoryFieldAcl(string right) : base(workplace.AccessControlCommon.AclObjectType.RepositoryField, right)
        {
        }

        /// <summary>
        /// Read and Update reuse the common read and modify right strings, and are built on first
        /// read in the same way as the folder rights.
        /// </summary>
        public static ReposistoryFieldAcl Read => Read_local ?? (Read_local = new ReposistoryFieldAcl(CommonReadRight));
        public static ReposistoryFieldAcl Update => update ?? (update = new ReposistoryFieldAcl(CommonModifyRight));
    }

    /// <summary>
    /// ACL entry type for action menus, with a single right, Use, that is built on first read.
    /// </summary>
    public class ActionMenuAcl : ObjectACL
    {
        private static ActionMenuAcl Use_local;

        public ActionMenuAcl(string right) : base(workplace.AccessControlCommon.AclObjectType.ActionMenu, right)
        {
        }

        /// <summary>
        /// The right string comes from the Use resource, so this entry follows that resource's
        /// value.
        /// </summary>
        public static ActionMenuAcl Use => Use_local ?? (Use_local = new ActionMenuAcl(Resources.Common.Resources.Use));
    }
}
