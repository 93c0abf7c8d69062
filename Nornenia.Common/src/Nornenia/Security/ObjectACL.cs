/*
 * Resolves an access right to its numeric id with a database lookup, holds the ACL details of one
 * item, and converts between right ids and the boolean flags of a DocumentRightList. The ObjectACL
 * constructor maps its AclObjectType to the ObjectType text stored in EditableRights and reads the
 * matching Id, throwing when no row matches, so any instance that exists holds a looked-up id. The
 * extension methods set one flag per matching id, derive implied flags from Read, and split the
 * flags into allowed and denied lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Data;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using workplace;
using wpcommon;

namespace Nornenia.Security
{
	using Common = workplace.AccessControlCommon;
	/// <summary>ACL right: command (menu item) or field (in object panel)
        /// </summary>
	[DebuggerDisplay("RightId={RightId} RightSynonym={RightSynonym}")]
	[DataContract]
	public partial class ObjectACL
	{
		/// <exception cref="ApplicationException"/>
		public ObjectACL(Common.AclObjectType type, string rightSynonym)
		{
			this._type = type;
			this._rightSynonym = rightSynonym;

			// The using blocks dispose the command and then the connection on every exit,
			// including when the exception below is thrown.
			using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (var command = conn.CreateCommand(transaction: null))
				{
					// The enum member's name is used as the stored ObjectType, except for two
					// members: RepositoryField is looked up as "Field" and ActionMenu as
					// "Command". Any other member, say one named Menu, is queried as "Menu".
					var s = type.ToString();
					if (type == Common.AclObjectType.RepositoryField) s = "Field"; else
					if (type == Common.AclObjectType.ActionMenu) s = "Command";

					// Only the schema prefix is formatted into the text directly; the type and
					// synonym go in as parameters, and the text AddParameterIn returns takes the
					// place of {1} and {2}.
					var sql = string.Format(@"SELECT Id FROM {0}EditableRights
WHERE ObjectType = {1} AND RightSynonym = {2}",
						ConfigurationFileManager.NorneniaDbSchemaDot,
						command.AddParameterIn("param3", DbType.AnsiString, s),
						command.AddParameterIn("param4", DbType.AnsiString, rightSynonym));

					command.CommandText = sql;
					// ExecuteScalar gives the first column of the first row: null when no row
					// matches, DBNull when the Id column holds NULL.
					var res = command.ExecuteScalar();

					// Both null and DBNull mean the pair has no stored right, so the constructor
					// fails rather than leave the id at zero.
					if (res != null && res != DBNull.Value)
					{
						// Convert.ToInt32 accepts any numeric type the provider returns, for
						// example long or decimal, provided the value fits in an int.
						this._rightId = Convert.ToInt32(res);
					}
					else
					{
						// The message shows the enum name as passed in, not the mapped text, so a
						// RepositoryField failure reads "RepositoryField" rather than "Field".
						throw new ApplicationException(String.Format(@"Invalid right ({0} {1})", rightSynonym, type.ToString()));
					}
				}
			}
		}

        /// <summary>
        /// Returns the synonym given to the constructor, not the id.
        /// </summary>
        public override string ToString()
        {
            return this.RightSynonym;
        }

        /// <summary>
        /// These properties are read-only; the constructor is the only place the backing fields are
        /// assigned.
        /// </summary>
        public Common.AclObjectType Type { get { return this._type; } }
        public string RightSynonym { get { return this._rightSynonym; } }
        public int RightId          { get { return this._rightId; } }

        private Common.AclObjectType _type;
        private string _rightSynonym;
        private int _rightId;
    }

    /// <summary>
    /// Carries the ACL details of one item in a form both binary and data-contract serialization
    /// can handle; the data contract includes only the [DataMember] properties.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AclInfo
    {
        /// <summary>
        /// Starts Rights as an empty list so callers can add entries without a null check.
        /// DataContractSerializer does not run constructors, so a deserialized instance whose data
        /// omits Rights can still hold null.
        /// </summary>
        public AclInfo()
        {
            this.Rights = new List<AssignedRights>();
        }

        [DataMember]
        public string ItemUri { get; set; }

        [DataMember]
        public int AclId { get; set; }

        [DataMember]
        public int CurrentAclId { get; set; }

        [DataMember]
        public Common.AclAssignmentType AclAssignmentType { get; set; }

        [DataMember]
        public List<AssignedRights> Rights { get; set; }
    }

}


namespace Nornenia.Security
{
    /// <summary>
    /// Extension methods that turn right ids into flags on a DocumentRightList, fill in flags
    /// implied by other flags, and split the flags into allowed and denied lists.
    /// </summary>
    public static class DocumentRightListExtensions
    {

        /// <summary>
        /// Sets the correct document object based on individual right.
        /// </summary>
        /// <param name="documentRightList">The document right list.</param>
        /// <param name="docAcl">The document acl.</param>
        /// <param name="allowed">if set to <c>true</c> [allowed].</param>
        public static void SetDocumentRightFlag(this DocumentRightList documentRightList, DocumentAcl docAcl, bool allowed)
        {
            // The chain compares against the RightId of each DocumentAcl static member in turn and
            // sets exactly one flag at the first match. An id that matches none leaves the list
            // unchanged. Some flag names differ from the right names: View sets ViewContents,
            // Delete sets DeleteContentsAllowed, ViewOCR sets OcrAllowed.
            if (docAcl.RightId == DocumentAcl.Create.RightId)
            {
                documentRightList.Create = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.View.RightId)
            {
                documentRightList.ViewContents = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.Read.RightId)
            {
                documentRightList.Read = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.Modify.RightId)
            {
                documentRightList.ModifyAllowed = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.Delete.RightId)
            {
                documentRightList.DeleteContentsAllowed = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.ChangePermissions.RightId)
            {
                documentRightList.ChangePermission = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.Print.RightId)
            {
                documentRightList.PrintAllowed = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.SendByMail.RightId)
            {
                documentRightList.SendByEmailIsAllowed = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.Save.RightId)
            {
                documentRightList.SaveIsAllowed = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.Copy.RightId)
            {
                documentRightList.CopyIsAllowed = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.Cut.RightId)
            {
                documentRightList.CutIsAllowed = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.StartWorkflow.RightId)
            {
                documentRightList.StartWorkflow = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.ViewAnnotation.RightId)
            {
                documentRightList.ViewAnnotation = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.ModifyAnnotation.RightId)
            {
                documentRightList.ModifyAnnotation = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.ViewOCR.RightId)
            {
                documentRightList.OcrAllowed = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.ViewPDF.RightId)
            {
                documentRightList.ViewPdf = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.ViewTiff.RightId)
            {
                documentRightList.ViewTiff = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.SetReminder.RightId)
            {
                documentRightList.SetReminder = allowed;
            }
            else if (docAcl.RightId == DocumentAcl.Share.RightId)
            {
                documentRightList.Share = allowed;
            }
        }

        /// <summary>
        /// Adds flags implied by rights already set, so call it after the SetDocumentRightFlag
        /// calls; a later SetDocumentRightFlag(…, false) can clear a derived flag again. It only
        /// ever sets flags to true and does nothing when Read is false.
        /// </summary>
        public static void AppendHiddenDocumentRights(this DocumentRightList documentRightList)
        {
            // Viewing restricted contents (pages) of docs
            if (documentRightList.Read)
            {
                // The chained assignment sets all eight viewing and export flags to true. For
                // example, Read true, ModifyAllowed false and DeleteContentsAllowed true gives
                // these eight plus CutIsAllowed, while ModifyAnnotation keeps whatever value it
                // had.
                documentRightList.CopyIsAllowed =
                documentRightList.PrintAllowed =
                documentRightList.SaveIsAllowed =
                documentRightList.ViewContents = 
                documentRightList.ViewAnnotation = 
                documentRightList.OcrAllowed =
                documentRightList.ViewTiff = 
                documentRightList.ViewPdf = true;

                // Annotation editing is derived only when both Read and Modify are present.
                if (documentRightList.ModifyAllowed)
                {
                    documentRightList.ModifyAnnotation = true;
                }

                // Cut is derived only when both Read and Delete are present.
                if (documentRightList.DeleteContentsAllowed)
                {
                    documentRightList.CutIsAllowed = true;
                }
            }
        }


        /// <summary>
        /// Sets the correct document object based on individual right.
        /// </summary>
        /// <param name="documentRightList">The document right list.</param>
        /// <param name="rightId">The right id.</param>
        /// <param name="allowed">if set to <c>true</c> [allowed].</param>
        public static void SetDocumentRightFlag(this DocumentRightList documentRightList, int rightId, bool allowed)
        {
            // Same mapping as the DocumentAcl overload, for callers that hold only the id; the two
            // chains must be kept in step when a right is added.
            if (rightId == DocumentAcl.Create.RightId)
            {
                documentRightList.Create = allowed;
            }
            else if (rightId == DocumentAcl.View.RightId)
            {
                documentRightList.ViewContents = allowed;
            }
            else if (rightId == DocumentAcl.Read.RightId)
            {
                documentRightList.Read = allowed;
            }
            else if (rightId == DocumentAcl.Modify.RightId)
            {
                documentRightList.ModifyAllowed = allowed;
            }
            else if (rightId == DocumentAcl.Delete.RightId)
            {
                documentRightList.DeleteContentsAllowed = allowed;
            }
            else if (rightId == DocumentAcl.ChangePermissions.RightId)
            {
                documentRightList.ChangePermission = allowed;
            }
            else if (rightId == DocumentAcl.Print.RightId)
            {
                documentRightList.PrintAllowed = allowed;
            }
            else if (rightId == DocumentAcl.SendByMail.RightId)
            {
                documentRightList.SendByEmailIsAllowed = allowed;
            }
            else if (rightId == DocumentAcl.Save.RightId)
            {
                documentRightList.SaveIsAllowed = allowed;
            }
            else if (rightId == DocumentAcl.Copy.RightId)
            {
                documentRightList.CopyIsAllowed = allowed;
            }
            else if (rightId == DocumentAcl.Cut.RightId)
            {
                documentRightList.CutIsAllowed = allowed;
            }
            else if (rightId == DocumentAcl.StartWorkflow.RightId)
            {
                documentRightList.StartWorkflow = allowed;
            }
            else if (rightId == DocumentAcl.ViewAnnotation.RightId)
            {
                documentRightList.ViewAnnotation = allowed;
            }
            else if (rightId == DocumentAcl.ModifyAnnotation.RightId)
            {
                documentRightList.ModifyAnnotation = allowed;
            }
            else if (rightId == DocumentAcl.ViewOCR.RightId)
            {
                documentRightList.OcrAllowed = allowed;
            }
            else if (rightId == DocumentAcl.ViewPDF.RightId)
            {
                documentRightList.ViewPdf = allowed;
            }
            else if (rightId == DocumentAcl.ViewTiff.RightId)
            {
                documentRightList.ViewTiff = allowed;
            }
            else if (rightId == DocumentAcl.SetReminder.RightId)
            {
                documentRightList.SetReminder = allowed;
            }
            else if (rightId == DocumentAcl.Share.RightId)
            {
                documentRightList.Share = allowed;
            }
        }

        /// <summary>
        /// Each of the nineteen flags goes into exactly one of the two lists, always in the same
        /// order, so the two counts together are always nineteen. A list with every flag false puts
        /// all nineteen rights in denyList.
        /// </summary>
        public static void GetAllowedDeniedDocumentRights(this DocumentRightList documentRightList, out List<DocumentRights> allowedList, out List<DocumentRights> denyList)
        {
            
            // New lists are created on every call, so the out values never carry entries from an
            // earlier call.
            allowedList = new List<DocumentRights>();
            denyList = new List<DocumentRights>();
            if (documentRightList.Create)
            {
                allowedList.Add(DocumentRights.Create);
            }
            else
            {
                denyList.Add(DocumentRights.Create);
            }

            if (documentRightList.ViewContents)
            {
                allowedList.Add(DocumentRights.ViewContents);
            }
            else
            {
                denyList.Add(DocumentRights.ViewContents);
            }

            if (documentRightList.Read)
            {
                allowedList.Add(DocumentRights.Read);
            }
            else
            {
                denyList.Add(DocumentRights.Read);
            }

            // The flag ModifyAllowed is reported as the Modify right.
            if (documentRightList.ModifyAllowed)
            {
                allowedList.Add(DocumentRights.Modify);
            }
            else
            {
                denyList.Add(DocumentRights.Modify);
            }

            // DeleteContentsAllowed is reported as the Delete right.
            if (documentRightList.DeleteContentsAllowed)
            {
                allowedList.Add(DocumentRights.Delete);
            }
            else
            {
                denyList.Add(DocumentRights.Delete);
            }

            if (documentRightList.ChangePermission)
            {
                allowedList.Add(DocumentRights.ChangePermission);
            }
            else
            {
                denyList.Add(DocumentRights.ChangePermission);
            }

            if (documentRightList.PrintAllowed)
            {
                allowedList.Add(DocumentRights.Print);
            }
            else
            {
                denyList.Add(DocumentRights.Print);
            }

            if (documentRightList.SendByEmailIsAllowed)
            {
                allowedList.Add(DocumentRights.SendByMail);
            }
            else
            {
                denyList.Add(DocumentRights.SendByMail);
            }

            if (documentRightList.SaveIsAllowed)
            {
                allowedList.Add(DocumentRights.Save);
            }
            else
            {
                denyList.Add(DocumentRights.Save);
            }

            if (documentRightList.CopyIsAllowed)
            {
                allowedList.Add(DocumentRights.Copy);
            }
            else
            {
                denyList.Add(DocumentRights.Copy);
            }

            if (documentRightList.CutIsAllowed)
            {
                allowedList.Add(DocumentRights.Cut);
            }
            else
            {
                denyList.Add(DocumentRights.Cut);
            }

            if (documentRightList.StartWorkflow)
            {
                allowedList.Add(DocumentRights.StartWorkflow);
            }
            else
            {
                denyList.Add(DocumentRights.StartWorkflow);
            }

            if (documentRightList.ViewAnnotation)
            {
                allowedList.Add(DocumentRights.ViewAnnotation);
            }
            else
            {
                denyList.Add(DocumentRights.ViewAnnotation);
            }

            if (documentRightList.ModifyAnnotation)
            {
                allowedList.Add(DocumentRights.ModifyAnnotation);
            }
            else
            {
                denyList.Add(DocumentRights.ModifyAnnotation);
            }

            // OcrAllowed is reported as ViewOCR, the reverse of the mapping in
            // SetDocumentRightFlag.
            if (documentRightList.OcrAllowed)
            {
                allowedList.Add(DocumentRights.ViewOCR);
            }
            else
            {
                denyList.Add(DocumentRights.ViewOCR);
            }

            // ViewPdf and ViewTiff are reported as ViewPDF and ViewTiff; along with the other
            // derived flags, these are true here whenever AppendHiddenDocumentRights ran with Read
            // set.
            if (documentRightList.ViewPdf)
            {
                allowedList.Add(DocumentRights.ViewPDF);
            }
            else
            {
                denyList.Add(DocumentRights.ViewPDF);
            }

            if (documentRightList.ViewTiff)
            {
                allowedList.Add(DocumentRights.ViewTiff);
            }
            else
            {
                denyList.Add(DocumentRights.ViewTiff);
            }

            if (documentRightList.SetReminder)
            {
                allowedList.Add(DocumentRights.SetReminder);
            }
            else
            {
                denyList.Add(DocumentRights.SetReminder);
            }

            // Share is the last check, so when allowed, Share is the final entry in allowedList;
            // otherwise it is the final entry in denyList.
            if (documentRightList.Share)
            {
                allowedList.Add(DocumentRights.Share);
            }
            else
            {
                denyList.Add(DocumentRights.Share);
            }
        }
    }
}
