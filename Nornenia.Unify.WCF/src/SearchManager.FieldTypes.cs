/*
 * Declares nested enums for field kinds and document field sources, and exposes a mail field
 * description's key, value type and column name as read-write properties with no checks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Principal;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF {
	public partial class SearchManager {
		
		/// <summary>
		/// DocumentField has Document's value 0, so the two compare equal and ToString may return
		/// either name.
		/// </summary>
		public enum FieldType {
			Document,
			Element,
			// Used by HitConverter
			DocumentField = Document
		}

		public static partial class HitConverter {
			public enum DocumentFieldSource {
				/// <summary>
				/// NotSet is 0, so an unassigned source reads as NotSet.
				/// </summary>
				NotSet,
				List,
				Hit
			}

			public partial class MailFieldDescription {
				public MailField Field { get { return fieldKey; } set { fieldKey = value; } }
				public Type Typ { get { return valueType; } set { valueType = value; } }
				public string FieldName { get { return columnName; } set { columnName = value; } }
			}
		}
	}
}
