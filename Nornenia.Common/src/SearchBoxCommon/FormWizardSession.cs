using System;

namespace SearchBoxCommon
{
    /// <summary>
    /// Wizard state kept between steps of the search-form setup. It is [Serializable] so it can be
    /// stored between requests; every field type it references must stay serializable too.
    /// </summary>
    [Serializable]
    public class FormWizardSession
    {
        public string action;
        public string archive;
        public Int32 hierarchyID;
        public string hierarchyName;
        public Int32 repositoryID;
        public string repositoryName;
        public Int32 formID;
        public string formName;
        public string formDescription;
        public FormType2 formType;

        public string controlsInXML;
        public bool isSfCreated;
        public string node;

        /// <summary>
        /// The next, back and cancel URLs replace the default navigation when set.
        /// </summary>
        public string nextUrl;        //Custom URL for using this HTML in HO
        public string backUrl;        //Custom URL for using this HTML in HO
        public string cancelUrl;        //Custom URL for using this HTML in HO
        public bool displayFirstDoc;

        public bool enableEditingPK;

        #region Added New Members

        public string internalid;
        public string componentid;

        public bool enableChangeHTML;

        public bool hidden;

        public SearchForm searchForm;

        #endregion


    }
}
