using System;

namespace Ixvavik.Core
{
	/// <summary>
	/// An item out of the NORNENIA Metadata table.
	/// </summary>
    [Serializable]
	public class ItemCaption
	{
        /// <summary>
        /// Both values are set only by the constructor and exposed read-only, so an instance never
        /// changes after creation.
        /// </summary>
        private string caption;
        private string uri;

        /// <summary>
        /// Constructor
        /// </summary>
        public ItemCaption(string caption, string uri)
        {
            // Values are stored as given; null is accepted for either.
            this.caption = caption;
            this.uri = uri;
        }

        /// <summary>
        ///The nornenia_caption value from metadata table.
        /// </summary>
        public string Caption
        {
            get { return caption; }
        }

        /// <summary>
        ///The uri of the item.
        /// </summary>
        public string Uri
        {
            get { return uri; }
        }
	} // class ItemCaption
}
