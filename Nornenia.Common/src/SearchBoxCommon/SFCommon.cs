#region Using

using System;

#endregion

namespace SearchBoxCommon
{
	#region Enumerations

		/// <summary>
		/// Wildcard specification for like searches.
		/// Front wildcards are slow.
		/// None is typically used for quick searches, where the user has provided wildcards.
		/// </summary>
		[Serializable]
		public enum LikeSearchWildCard
		{
			/// <summary>
			/// Back is zero and so the default when no wildcard position is given.
			/// </summary>
			Back = 0,
			Front = 1,
			None = 2,
			Both = 3
		}

		/// <summary>
		/// Determines what state the search result should be presented in.
		/// Early on it was decided that the only place that needed different result-
		/// state was the itemgrid, which had the name from the repository - but for
		/// going down the new directory style path, the folderkey was needed, as well
		/// as completely other properties. This and the fact that the treenode
		/// format is widely used, and identical for all types of hierachies, the
		/// above was not feasible.
		/// </summary>
		[Serializable]
		public enum ResultFormatFor
		{
			/// <summary>
			/// Node is zero, making the tree-node format the default result state.
			/// </summary>
			Node = 0,
			Item = 1,
			Grid = 2
		}

		/// <summary>
		/// In the search box the type of the gui justification.
		/// </summary>
		[Serializable]
		public enum Align2
		{
			/// <summary>
			/// NotSet at zero means no alignment was chosen, distinct from Left.
			/// </summary>
			NotSet = 0,
			Left = 1,
			Center = 2,
			Right = 3,
			Justify = 4
		}

		/// <summary>
		/// Describes several basic column type in a result set that are
		/// presented in a grid.
		///  - Text column, just text, might be a dynamic binding to a template.
		///  - Icon columns, can be used for size, media and resource types
		///  - Hyperlink columns, with a URL from a ResultColumn
		///  - Hyperlink with Iconcolumn, where the icon is the ClickEvent
		///  - User Image columns, with a URL link to an image
		/// </summary>
		[Serializable]
		public enum ColumnType2
		{
			/// <summary>
			/// Text at zero is the default column kind.
			/// </summary>
			Text = 0,
			Icon = 1,
			Hyperlink = 2,
			HyperlinkedIcon = 3,
			UserImage = 4
		}

		/// <summary>
		/// The type of the form control, basically a mix of
		/// form controls and gui controls.
		/// </summary>
		[Serializable]
		public enum FormControlType2
		{
			/// <summary>
			/// NotSet at zero flags an unconfigured control.
			/// </summary>
			NotSet = 0,
			FullText = 1,
			Image = 2,
			Label = 3,
			Rule = 4,
			TextBox = 5,
			DropDown = 6,
			DropDownList = 7,
			Hidden = 8,
			// Used by the search box module; the numbers are this project's own.
			Textbox = TextBox,
			Combobox = 9,
			Lookup = 10,
			SingleLineText = 11,
			Hierarchy = 12,
			HierarchyLookUpPopUp = 13,
			HierarchyLookUpList = 14,
			SEARCH_TEXT_LOOKUPDATE_FIELDCONTROL = 15,
			SEARCH_TEXT_LOOKUPDATERANGE_FIELDCONTROL = 16,
			// Used by the search engine; the numbers are this project's own.
			Datepicker = 17,
			InlineRadio = 18,
			Listbox = 19
		}

		/// <summary>
		/// The type of the form, not all are supported in the gui yet.
		/// </summary>
		[Serializable]
		public enum FormType2
		{
			/// <summary>
			/// Numbers are stable identifiers for form kinds; append new ones after IP_SearchForm.
			/// </summary>
			NotSet = 0,
			MasterItemForm = 1,
			WorkflowForm = 2,
			DocPropertiesForm = 3,
			ClassificationForm = 4,
			MySearchform = 5,
			PublicSearchform = 6,
			SavedSearchform = 7,
			RecentQueryForm = 8,
			HiddenSearchForm = 9,
			IP_SearchForm = 10,
			// Used by the docdesk module: the document form (own number, kept apart from
			// the names above because form types are stored by name).
			Document = 100,
			// Used by the search box module; the numbers are this project's own.
			Repository = 11,
			SearchForm = 12,
			Lookup = 13,
			Spatial = 14,
			SearchTask = 15,
			SearchTaskForLookup = 16,
			Hierarchy = 17,
			Edit = 18,
			Fulltext = 19,
			Classification = 20,
			DocumentProperty = 21,
			WorkflowSearch = 22,
			NotNamedSearch = 23,
			Hidden = 24,
			HiddenPublished = 25,
			Published = 26,
			Predefined = 27,
			RecentQuery = 28,
			RecentQueries = 29,
			Storage = 30,
			SearchFormBackup = 31,
			SearchFormMask = 32,
			PALMSAVETASKMONITORING = 33,
			PALMSAVEENVISION = 34,
			PALMOVERVIEW = 35,
			SECURITY = 36,
			// Used by NorneniaWCF: forms of the archive (own number).
			Archive = 37
		}

		/// <summary>
		/// Operator in a search attribute or search constraint.
		/// </summary>
		[Serializable]
		public enum Op
		{
			/// <summary>
			/// Six comparison operators; eq at zero is the default.
			/// </summary>
			eq = 0,
			like = 1,
			neq = 2,
			lt = 3,
			gt = 4,
			isnull = 5,
			notpair = 6
		}

		/// <summary>
		/// The range in that the search is to be conducted.
		/// NotSet does not mean implicit by design, this is intentional.
		/// </summary>
		[Serializable]
		public enum SfControlSearchRange
		{
			/// <summary>
			/// NotSet is a separate state and is not read as any default range.
			/// </summary>
			NotSet = 0,
			Level = 1,
			Hierarchy = 2,
			LevelLimitation = 3
		}

		/// <summary>
		/// How many values are allowed.
		/// </summary>
		public enum ValueCount
		{
			/// <summary>
			/// None at zero means the field accepts no values.
			/// </summary>
			None = 0,
			One = 1,
			Pair = 2,
			Multiple = 3
		}


	#endregion
}
