/*
 * Builds a view context that takes the document EID from the request and also parses the optional
 * integers ColorDepth and BoolGray; retrieval is inherited from ViewContext.
 */
using System;
using System.Web;
using Nornenia.Archive;
using Nornenia.Archive.Viewer.ViewContexts;

namespace App.Common {
	internal class EidViewContext: ViewContext {
		private int colorDepth = -1;

		private int boolGray = -1;

		public EidViewContext(HttpRequest request): base(request) {
			// NorneniaC-CollectionID carries the document's EID here, not the ObjectID parameter.
			eid = new EID(request["NorneniaC-CollectionID"]);
			string value = request["ColorDepth"];
			// If the value is absent or empty, the field keeps -1. A non-numeric value makes
			// Convert.ToInt32 throw FormatException.
			if (!String.IsNullOrEmpty(value)) 
				this.colorDepth = Convert.ToInt32(value);
			value = request["BoolGray"];
			if (!String.IsNullOrEmpty(value)) 
				this.boolGray = Convert.ToInt32(value);
		}
	}
}
