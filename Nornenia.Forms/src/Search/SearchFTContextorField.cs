/*
 * List search field exported to MEF under the name SearchFTContextor that adds a path for
 * contextor images, starting empty rather than null, and a maximum result count that stays zero
 * until set.
 */
using System;
using System.ComponentModel.Composition;
using Nornenia.Forms.Controls;

namespace Nornenia.Forms.Search
{
    #region SearchFTContextorField
    [Export(typeof(IFormControl))]
    [ExportMetadata("Name", "SearchFTContextor")]
    [Serializable]
    public class SearchFTContextorField : SearchListField
    {
        protected string _contextorImagesPath = string.Empty;

        public SearchFTContextorField()
        {

        }

        #region Public Properties

        public string ContextorImagesPath
        {
            get
            {
                return _contextorImagesPath;
            }
            set
            {
                _contextorImagesPath = value;
            }
        }

        public int MaxResults { get; set; }
        #endregion

    }
    #endregion
}
