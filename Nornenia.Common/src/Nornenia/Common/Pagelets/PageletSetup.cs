/*
 * Serializable settings for one pagelet: its ID, height as text, region number and properties
 * object.
 */
namespace Nornenia.Common.Pagelets
{
    using System;

    [Serializable]
    public class PageletSetup 
    {
        public string PageletID { get; set;}

        public string Height { get; set; }

        public int RegionID { get; set; }

        public IPageletProperties Properties { get; set; }
    }
}
