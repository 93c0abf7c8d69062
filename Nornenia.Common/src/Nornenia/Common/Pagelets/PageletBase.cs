/*
 * Base user control for pagelets. It stores a title, a content URL and the PageletSetup it was
 * built from, and its OnLoad runs the base OnLoad first, then registers the client function.
 */
using System;
using System.Web.UI;

namespace Nornenia.Common.Pagelets
{
    /// <summary>
    /// Base for page tiles; on load it registers a script function that returns the control's client ID,
    /// so client code can find its box.
    /// </summary>
    public class PageletBase : UserControl, IPagelet
    {
        #region Public Properties

        string _Title;
        string _ContentUrl;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        public string ContentUrl
        {
            get { return _ContentUrl; }
            set { _ContentUrl = value; }
        }

        /// <summary>
        /// For ID "news" this gives "__news_GetBoxFunction". The same string is the script key, so
        /// a second control of the same type and ID on the page adds no second function.
        /// </summary>
        public string jsGetBoxReference
        {
            get { return string.Format("__{0}_GetBoxFunction", ID); }
        }

        /// <summary>
        /// The single quotes make the ClientID a JavaScript string literal inside the generated
        /// function body.
        /// </summary>
        public string jsGetBoxClientID
        {
            get { return string.Format("'{0}'", ClientID);}
        }

        PageletSetup _PageletSetup;

        public PageletSetup PageletSetup
        {
            get { return _PageletSetup; }
            set { _PageletSetup = value; }
        }
        #endregion
        #region Protected

        protected void createGetBox()
        {
            // With ID "news" and ClientID "ctl00_news" this emits function __news_GetBoxFunction
            // () { return 'ctl00_news'; }, and the final true wraps it in script tags.
            Page.ClientScript.RegisterStartupScript(GetType(), jsGetBoxReference,
                                                    string.Format(@"function {0} () 
                                                    {{
                                                     return {1};
                                                    }}", jsGetBoxReference, jsGetBoxClientID), true);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            createGetBox();
        }

        #endregion
    }
}
