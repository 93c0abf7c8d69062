/*
 * Serializable description of one page: its identifiers, the pagelet settings placed on it and
 * each region's size as text.
 */
namespace Nornenia.Common.Pagelets
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class PageSetup 
    {
        #region Public Properties

        public string PageID { get; set; }

        public string LayoutID { get; set; }

        public List<PageletSetup> Pagelets {get; set;}

        public string[] RegionsSize { get; set; }
        #endregion
    }
}
