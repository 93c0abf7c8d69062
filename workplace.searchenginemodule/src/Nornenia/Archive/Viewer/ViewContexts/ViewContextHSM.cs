/*
 * Takes the file ids from a comma-separated HSMIDs parameter, so "12,34" gives ids 12 and 34.
 * Retrieve fills an HSMPseudoDocument with one entry per id.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Linq;

namespace Nornenia.Archive.Viewer.ViewContexts {
	public class ViewContextHSM: ViewContext {
	    internal List<int> fileIds;

		public ViewContextHSM(HttpRequest request): base(request) {
			string hsmIDsString = GetRequestValue<string>("HSMIDs");
			string[] parts = hsmIDsString.Split(',');
			fileIds = new List<int>(parts.Select(x => int.Parse(x)));
		}

		public override void Retrieve(INorneniaArchive paa) {
			HSMPseudoDocument doc = new HSMPseudoDocument(this);
			// The document is set before the loop, so if GetFile throws, it keeps the entries
			// added so far.
			this.document = doc;

			foreach (int id in this.fileIds) 
			{
				using (FileOut fileOut = paa.GetFile(new FileID(id))) {
				    doc.AddContent(id, fileOut.FileName);
				}
			}
		}
	}
}
