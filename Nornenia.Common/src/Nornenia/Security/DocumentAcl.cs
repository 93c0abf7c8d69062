/*
 * Defines the document access rights as named DocumentAcl instances, each built on ObjectACL with
 * the Document object type and a right name string. Static properties create each instance on
 * first read and keep it in a static field, so later reads return that same object. Lookup methods
 * map two DocumentRights enums to these instances, and map a numeric right id back to an enum
 * value. Each lookup throws ArgumentOutOfRangeException when nothing matches. GetAllDocumentAcls
 * lists the same 19 rights that the second GetDocumentAcl overload and GetDocumentRights handle.
 */
namespace Nornenia.Security
{
	using System;
	using System.Collections.Generic;
	using System.Security.Principal;

	using Nornenia.Security;
	using workplace;
	using Nornenia.API;
	using Nornenia.Plugins;

	/// <summary>
	/// Class representing a document ACL role.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public class DocumentAcl : ObjectACL
	{
		/// <summary>
		/// Backing fields for the cached instances; each stays null until its property is first
		/// read. Field names do not always match their property: s_manage backs ChangePermissions
		/// and s_executeOperation backs Delete.
		/// </summary>
		private static DocumentAcl s_create;
		private static DocumentAcl s_copy;
		private static DocumentAcl s_manage;
		private static DocumentAcl s_cut;
		private static DocumentAcl s_executeOperation;
		private static DocumentAcl s_modify;
		private static DocumentAcl s_modifyAnnotation;
		private static DocumentAcl s_print;
		private static DocumentAcl s_read;
		private static DocumentAcl s_save;
		private static DocumentAcl s_sendByMail;
		private static DocumentAcl s_startWorkflow;
		/// <summary>
		/// Unlike the other backing fields, share and setReminder are public, so outside code can
		/// assign them and change what Share and SetReminder return; assigning null makes the next
		/// read create a fresh instance.
		/// </summary>
		public static DocumentAcl share;
		public static DocumentAcl setReminder;
		private static DocumentAcl s_view;
		private static DocumentAcl s_viewAnnotation;
		private static DocumentAcl s_viewOCR;
		private static DocumentAcl s_viewPDF;
		private static DocumentAcl s_viewTiff;


        /// <summary>
        /// Passes the Document object type and the given right name to the ObjectACL base; an
        /// instance made here is a separate object from the cached one that a static property
        /// returns for the same name.
        /// </summary>
        public DocumentAcl(string right) : base(workplace.AccessControlCommon.AclObjectType.Document, right)
        {
        }

		/// <summary>
		/// Maps the Nornenia.API enum to the cached instance and handles 14 rights; any value
		/// without a case, including the view-format, reminder and share rights handled by the
		/// overload below, reaches default and throws.
		/// </summary>
		public static DocumentAcl GetDocumentAcl(Nornenia.API.DocumentRights docRight)
		{
			switch (docRight)
			{
				case Nornenia.API.DocumentRights.Create:
					return Create;
				case Nornenia.API.DocumentRights.View:
					return View;
				case Nornenia.API.DocumentRights.Read:
					return Read;
				case Nornenia.API.DocumentRights.Modify:
					return Modify;
				case Nornenia.API.DocumentRights.Delete:
					return Delete;
				case Nornenia.API.DocumentRights.ChangePermission:
					return ChangePermissions;
				case Nornenia.API.DocumentRights.Print:
					return Print;
				case Nornenia.API.DocumentRights.SendByEmail:
					return SendByMail;
				case Nornenia.API.DocumentRights.Save:
					return Save;
				case Nornenia.API.DocumentRights.Copy:
					return Copy;
				case Nornenia.API.DocumentRights.Cut:
					return Cut;
				case Nornenia.API.DocumentRights.StartWorkflow:
					return StartWorkflow;
				case Nornenia.API.DocumentRights.ViewAnnotation:
					return ViewAnnotation;
				case Nornenia.API.DocumentRights.ModifyAnnotation:
					return ModifyAnnotation;
				default:
					// With this constructor the first string becomes the exception's ParamName,
					// and the formatted text carrying the rejected value becomes its Message.
					throw new ArgumentOutOfRangeException("Unknown document Operation: ",
						String.Format("Etwas aus der Bereichssuche erzeugen - Unbekannte Document-Operation: {0}", docRight));
			}
		}

		/// <summary>
		/// Reverse lookup that compares the id with each cached instance's RightId in turn, so the
		/// first match wins if two rights ever share an id. Because each check reads a property, a
		/// call creates every instance up to the match. For example, an id equal to
		/// SendByMail.RightId returns DocumentRights.Email, whose name differs from the ACL's.
		/// </summary>
		public static DocumentRights GetDocumentRights(int docRightId)
		{
			if (docRightId == DocumentAcl.Create.RightId) return DocumentRights.Create;
			if (docRightId == DocumentAcl.View.RightId) return DocumentRights.View;
			if (docRightId == DocumentAcl.Read.RightId) return DocumentRights.Read;
			if (docRightId == DocumentAcl.Modify.RightId) return DocumentRights.Modify;
			if (docRightId == DocumentAcl.Delete.RightId) return DocumentRights.Delete;
			if (docRightId == DocumentAcl.ChangePermissions.RightId) return DocumentRights.ChangePermissions;
			if (docRightId == DocumentAcl.Print.RightId) return DocumentRights.Print;
			if (docRightId == DocumentAcl.SendByMail.RightId) return DocumentRights.Email;
			if (docRightId == DocumentAcl.Save.RightId) return DocumentRights.Save;
			if (docRightId == DocumentAcl.Copy.RightId) return DocumentRights.Copy;
			if (docRightId == DocumentAcl.Cut.RightId) return DocumentRights.Cut;
			if (docRightId == DocumentAcl.StartWorkflow.RightId) return DocumentRights.StartWorkflow;
			if (docRightId == DocumentAcl.ViewAnnotation.RightId) return DocumentRights.ViewAnnotation;
			if (docRightId == DocumentAcl.ModifyAnnotation.RightId) return DocumentRights.ModifyAnnotation;
			if (docRightId == DocumentAcl.ViewOCR.RightId) return DocumentRights.ViewOCR;
			if (docRightId == DocumentAcl.ViewPDF.RightId) return DocumentRights.ViewPDF;
			if (docRightId == DocumentAcl.ViewTiff.RightId) return DocumentRights.ViewTiff;
			if (docRightId == DocumentAcl.SetReminder.RightId) return DocumentRights.SetReminder;
			if (docRightId == DocumentAcl.Share.RightId) return DocumentRights.Share;
			// Reached only when none of the 19 RightId values equals the id.
			throw new ArgumentOutOfRangeException("Unknown DocumentRights-Id: ",
				String.Format("Etwas aus der Bereichssuche erzeugen - Unbekannte Document-Operation: {0}", docRightId));
		}

		/// <summary>
		/// Builds a new list on every call, so a caller can add or remove entries without affecting
		/// other callers; the elements are still the shared cached instances. The order matches the
		/// checks in GetDocumentRights.
		/// </summary>
		public static List<DocumentAcl> GetAllDocumentAcls()
		{
			return new List<DocumentAcl>
			{
				DocumentAcl.Create,
				DocumentAcl.View,
				DocumentAcl.Read,
				DocumentAcl.Modify,
				DocumentAcl.Delete,
				DocumentAcl.ChangePermissions,
				DocumentAcl.Print,
				DocumentAcl.SendByMail,
				DocumentAcl.Save,
				DocumentAcl.Copy,
				DocumentAcl.Cut,
				DocumentAcl.StartWorkflow,
				DocumentAcl.ViewAnnotation,
				DocumentAcl.ModifyAnnotation,
				DocumentAcl.ViewOCR,
				DocumentAcl.ViewPDF,
				DocumentAcl.ViewTiff,
				DocumentAcl.SetReminder,
				DocumentAcl.Share,
			};
		}
		
		/// <summary>
		/// Overload for the other DocumentRights enum, covering all 19 rights in
		/// GetAllDocumentAcls; here Email maps to SendByMail and ChangePermissions keeps its plural
		/// name.
		/// </summary>
		public static DocumentAcl GetDocumentAcl(DocumentRights docRight)
		{
			switch (docRight)
			{
				case DocumentRights.Create:
					return Create;
				case DocumentRights.View:
					return View;
				case DocumentRights.Read:
					return Read;
				case DocumentRights.Modify:
					return Modify;
				case DocumentRights.Delete:
					return Delete;
				case DocumentRights.ChangePermissions:
					return ChangePermissions;
				case DocumentRights.Print:
					return Print;
				case DocumentRights.Email:
					return SendByMail;
				case DocumentRights.Save:
					return Save;
				case DocumentRights.Copy:
					return Copy;
				case DocumentRights.Cut:
					return Cut;
				case DocumentRights.StartWorkflow:
					return StartWorkflow;
				case DocumentRights.ViewAnnotation:
					return ViewAnnotation;
				case DocumentRights.ModifyAnnotation:
					return ModifyAnnotation;
				case DocumentRights.ViewOCR:
					return ViewOCR;
				case DocumentRights.ViewPDF:
					return ViewPDF;
				case DocumentRights.ViewTiff:
					return ViewTiff;
				case DocumentRights.SetReminder:
					return SetReminder;
				case DocumentRights.Share:
					return Share;
				default:
					throw new ArgumentOutOfRangeException("Unknown document Operation: ",
						String.Format("Etwas aus der Bereichssuche erzeugen - Unbekannte Document-Operation: {0}", docRight));
			}
		}

		/// <summary>
		/// Each right property below follows the same pattern: create the instance with its right
		/// name on first read, store it, and return the stored object from then on.
		/// </summary>
		public static DocumentAcl ChangePermissions
		{
			get
			{
				// The changePermissions instance is kept in s_manage.
				if (DocumentAcl.s_manage == null)
					DocumentAcl.s_manage = new DocumentAcl("changePermissions");
				return DocumentAcl.s_manage;
			}
		}

		public static DocumentAcl Copy
		{
			get
			{
				if (DocumentAcl.s_copy == null)
					DocumentAcl.s_copy = new DocumentAcl("copy");
				return DocumentAcl.s_copy;
			}
		}

		public static DocumentAcl Create
		{
			get
			{
				if (DocumentAcl.s_create == null)
					DocumentAcl.s_create = new DocumentAcl("create");
				return DocumentAcl.s_create;
			}
		}

		public static DocumentAcl Cut
		{
			get
			{
				if (DocumentAcl.s_cut == null)
					DocumentAcl.s_cut = new DocumentAcl("cut");
				return DocumentAcl.s_cut;
			}
		}

		public static DocumentAcl Delete
		{
			get
			{
				// The delete instance is kept in s_executeOperation.
				if (DocumentAcl.s_executeOperation == null)
					DocumentAcl.s_executeOperation = new DocumentAcl("delete");
				return DocumentAcl.s_executeOperation;
			}
		}

		public static DocumentAcl Modify
		{
			get
			{
				if (DocumentAcl.s_modify == null)
					DocumentAcl.s_modify = new DocumentAcl("modify");
				return DocumentAcl.s_modify;
			}
		}

		public static DocumentAcl ModifyAnnotation
		{
			get
			{
				if (DocumentAcl.s_modifyAnnotation == null)
					DocumentAcl.s_modifyAnnotation = new DocumentAcl("modifyAnnotation");
				return DocumentAcl.s_modifyAnnotation;
			}
		}

		public static DocumentAcl Print
		{
			get
			{
				if (DocumentAcl.s_print == null)
					DocumentAcl.s_print = new DocumentAcl("print");
				return DocumentAcl.s_print;
			}
		}

		public static DocumentAcl Read
		{
			get
			{
				if (DocumentAcl.s_read == null)
					DocumentAcl.s_read = new DocumentAcl("read");
				return DocumentAcl.s_read;
			}
		}

		public static DocumentAcl Save
		{
			get
			{
				if (DocumentAcl.s_save == null)
					DocumentAcl.s_save = new DocumentAcl("save");
				return DocumentAcl.s_save;
			}
		}

		public static DocumentAcl SendByMail
		{
			get
			{
				if (DocumentAcl.s_sendByMail == null)
					DocumentAcl.s_sendByMail = new DocumentAcl("sendByMail");
				return DocumentAcl.s_sendByMail;
			}
		}

		public static DocumentAcl StartWorkflow
		{
			get
			{
				if (DocumentAcl.s_startWorkflow == null)
					DocumentAcl.s_startWorkflow = new DocumentAcl("startWorkflow");
				return DocumentAcl.s_startWorkflow;
			}
		}

		/// <summary>
		/// Share and SetReminder store their instances in the public fields, so they return
		/// whatever those fields were last set to.
		/// </summary>
		public static DocumentAcl Share
		{
			get
			{
				if (DocumentAcl.share == null)
					DocumentAcl.share = new DocumentAcl("share");
				return DocumentAcl.share;
			}
		}

		public static DocumentAcl SetReminder
		{
			get
			{
				if (DocumentAcl.setReminder == null)
					DocumentAcl.setReminder = new DocumentAcl("setReminder");
				return DocumentAcl.setReminder;
			}
		}

		public static DocumentAcl View
		{
			get
			{
				if (DocumentAcl.s_view == null)
					DocumentAcl.s_view = new DocumentAcl("view");
				return DocumentAcl.s_view;
			}
		}

		public static DocumentAcl ViewAnnotation
		{
			get
			{
				if (DocumentAcl.s_viewAnnotation == null)
					DocumentAcl.s_viewAnnotation = new DocumentAcl("viewAnnotation");
				return DocumentAcl.s_viewAnnotation;
			}
		}

		/// <summary>
		/// ViewOCR, ViewPDF and ViewTiff can be reached through the second GetDocumentAcl overload,
		/// GetDocumentRights and GetAllDocumentAcls, but not through the Nornenia.API overload.
		/// </summary>
		public static DocumentAcl ViewOCR
		{
			get
			{
				if (DocumentAcl.s_viewOCR == null)
					DocumentAcl.s_viewOCR = new DocumentAcl("viewOCR");
				return DocumentAcl.s_viewOCR;
			}
		}

		public static DocumentAcl ViewPDF
		{
			get
			{
				if (DocumentAcl.s_viewPDF == null)
					DocumentAcl.s_viewPDF = new DocumentAcl("viewPDF");
				return DocumentAcl.s_viewPDF;
			}
		}

		public static DocumentAcl ViewTiff
		{
			get
			{
				if (DocumentAcl.s_viewTiff == null)
					DocumentAcl.s_viewTiff = new DocumentAcl("viewTiff");
				return DocumentAcl.s_viewTiff;
			}
		}

		/// <summary>
		/// Adds no behaviour of its own and returns the text that ObjectACL produces.
		/// </summary>
		public override String ToString()
		{
			return base.ToString();
		}
	}
}
