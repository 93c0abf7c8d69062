namespace HierarchyCommon
{
    public partial class HierarchyInfo
    {
        // Members the WCF service (NorneniaWCF) reads; not data members, so the contract stays as it is.

        /// <summary>Same as hierarchyID.</summary>
        public int id
        {
            get { return hierarchyID; }
            set { hierarchyID = value; }
        }

        /// <summary>The hierarchy type as a number (compared with resource type numbers).</summary>
        public int type => (int)hierarchyType;

        /// <summary>Id of the site (group site record) hierarchy this hierarchy belongs to; 0: none known.</summary>
        public int gsrId { get; set; }

        /// <summary>Area of the site the hierarchy belongs to (NotSet unless a caller sets it).</summary>
        public AreaCode AreaCode { get; set; }

        /// <summary>Component id of the site the hierarchy belongs to (null unless a caller sets it).</summary>
        public string SiteCompId { get; set; }

        /// <summary>Database owner (schema) of the hierarchy's tables (null unless a caller sets it).</summary>
        public string Owner { get; set; }

    }
}
