/*
 * Defines two XML-serializable result layouts. ResultFormat2 keeps grid and item columns in
 * ArrayList-based collections, while ResultFormat3 uses typed lists and adds component bookkeeping
 * through IComponent. Each has a lookup of a grid column by data field, plus static Serialize and
 * Deserialize methods that round-trip an instance through XmlSerializer and a MemoryStream.
 * ResultFormat3.GetDefaultResultFormat builds a layout from a Repository: it picks a node caption
 * column, then creates one grid column and one item column per repository field through
 * GetItemGridColumns.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;

using Nornenia;
using Nornenia.API;
using Nornenia.API.Loader;
using Nornenia.DB;

using SearchBoxCommon;
using HierarchyCommon;

namespace SearchBoxCommon
{
    #region Original
    [Serializable]
    public class ResultFormat2
    {

        public string NodeCaptionColumnname;
        public string NodeCaptionPreFix;

        private GridColumns _gridcolumns;
        private ItemColumns _itemcolumns;

        public string webretrieveurl;

        /// <summary>
        /// XmlSerializer also calls this constructor, so both column lists are non-null even when
        /// the XML has no column elements, and the icon defaults apply unless the XML overrides
        /// them.
        /// </summary>
        public ResultFormat2()
        {
            _gridcolumns = new GridColumns();
            _itemcolumns = new ItemColumns();
            initialized();
        }


        /// <summary>
        /// XmlElement on a collection writes each column as its own repeated &lt;gridcolumns&gt;
        /// element, with no wrapping array element.
        /// </summary>
        [XmlElement("gridcolumns", typeof(GridColumn2))]
        public GridColumns GridColumns
        {
            get { return _gridcolumns; }
            set { _gridcolumns = value; }
        }


        [XmlElement("itemcolumns", typeof(ItemColumn2))]
        public ItemColumns ItemColumns
        {
            get { return _itemcolumns; }
            set { _itemcolumns = value; }
        }

        #region additional property

        public int hierarchyID;
        public int levelID;

        public string displayName;
        public bool showMainIcon;
        public bool showMagnaTxtViewIcon;
        public string treenodeicon;

        /// <summary>
        /// These start as "" rather than null, so XmlSerializer writes them as empty elements
        /// instead of omitting them.
        /// </summary>
        public string archive = "";
        public string archiveUnit = "";

        /// <summary>
        /// Can be called again to restore the two icon defaults; it touches no other field.
        /// </summary>
        public void initialized()
        {
            showMainIcon = true;
            showMagnaTxtViewIcon = false;
        }

        #endregion

        // returns direct reference to matching GridColumn object
        // based on matching essential properties
        public GridColumn2 gridcolumn(string datafield)
        {
            // Exact, case-sensitive match on DataField. The first match wins when several columns
            // share a field, and null means there is no match. A non-GridColumn2 element throws
            // InvalidCastException at the cast.
            foreach (Object o in _gridcolumns)
            {
                GridColumn2 g = (GridColumn2)o;


                #region get matching gridcolumn by essential properties

                if (g.DataField == datafield)
                {
                    return g;
                }

                #endregion


            }
            return null;
        }
        #region Class Support Code
        // Supports reading/writing an instance of this class from/to a string
        static public string Serialize(ResultFormat2 rf)
        {
            // The stream must be rewound before reading, or ReadToEnd would start at the end and
            // return an empty string.
            MemoryStream stream = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(typeof(ResultFormat2));
            xs.Serialize(stream, rf);
            // Rewind the stream back to the beginning for reading
            stream.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(stream);
            string ret = sr.ReadToEnd();
            stream.Close();
            return ret;
        }
        static public ResultFormat2 Deserialize(string xml)
        {


            // Null, empty or whitespace-only input returns null instead of throwing, but malformed
            // XML still makes XmlSerializer throw InvalidOperationException.
            if (xml == null || xml.Trim() == "")
            {
                return null;
            }


            MemoryStream stream = new MemoryStream();
            // Flush moves the buffered text into the stream before the rewind, so the serializer
            // reads the complete XML.
            StreamWriter sw = new StreamWriter(stream);
            sw.Write(xml);
            sw.Flush();
            stream.Seek(0, SeekOrigin.Begin);
            XmlSerializer xs = new XmlSerializer(typeof(ResultFormat2));
            return (ResultFormat2)xs.Deserialize(stream);
        }
        #endregion
    }
    #endregion

    #region New
    [Serializable]
    public class ResultFormat3 : IComponent
    {

        public string displayName;
        public string NodeCaptionColumnname;
        public string NodeCaptionPreFix;


        public string sortOrder;


        private GridColumns3 _gridcolumns;
        private ItemColumns3 _itemcolumns;

        public bool showMainIcon;
        public bool showMagnaTxtViewIcon;

        /// <summary>
        /// Created lazily by the DependentObjects getter, so it may be null until that getter first
        /// runs.
        /// </summary>
        private DependentObjectList dependentObjects;

        /// <summary>
        /// Backing fields for the IComponent properties RepositoryID, HierarchyLevelID and
        /// ComponentID.
        /// </summary>
        int repositoryID;
        int hierarchyLevelID;
        string componentID;
        public string treenodeicon;

        public ResultFormat3()
        {
            _gridcolumns = new GridColumns3();
            _itemcolumns = new ItemColumns3();
            sortOrder = "";
            initialized();
        }


        [XmlElement("gridcolumns", typeof(GridColumn3))]
        public GridColumns3 GridColumns
        {
            get { return _gridcolumns; }
            set { _gridcolumns = value; }
        }


        [XmlElement("itemcolumns", typeof(ItemColumn3))]
        public ItemColumns3 ItemColumns
        {
            get { return _itemcolumns; }
            set { _itemcolumns = value; }
        }



        public void initialized()
        {
            showMainIcon = true;
            showMagnaTxtViewIcon = false;
        }

        // returns direct reference to matching GridColumn object
        // based on matching essential properties
        public GridColumn3 gridcolumn(string datafield)
        {
            // Case-insensitive, unlike ResultFormat2.gridcolumn. The first match is returned, and
            // a column with a null DataField, or a null argument, throws on ToLower.
            foreach (GridColumn3 g in _gridcolumns)
            {
                if (g.DataField.ToLower() == datafield.ToLower())
                {
                    return g;
                }
            }
            return null;
        }
        #region Class Support Code
        // Supports reading/writing an instance of this class from/to a string
        static public string Serialize(ResultFormat3 rf)
        {
            MemoryStream stream = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(typeof(ResultFormat3));
            xs.Serialize(stream, rf);
            // Rewind the stream back to the beginning for reading
            long p = stream.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(stream);
            string ret = sr.ReadToEnd();
            stream.Close();
            return ret;
        }
        static public ResultFormat3 Deserialize(string xml)
        {

            if (xml == null || xml.Trim() == "")
            {
                return null;
            }

            MemoryStream stream = new MemoryStream();
            StreamWriter sw = new StreamWriter(stream);
            sw.Write(xml);
            sw.Flush();
            long p = stream.Seek(0, SeekOrigin.Begin);
            XmlSerializer xs = new XmlSerializer(typeof(ResultFormat3));
            return (ResultFormat3)xs.Deserialize(stream);
        }
        #endregion


        /// <summary>
        /// Picks the caption column in this order: "docnumber" if repositoryFieldList.Contains
        /// reports it; else "originaldocnumber" when the table name is VIEW_GENDOC in any letter
        /// case; else the column of the first primary key. Both icons are turned off. Each field
        /// then adds one grid column and one item column in list order, so fields docnumber and
        /// title give two of each, with docnumber's grid column sorted "desc".
        /// </summary>
        public static ResultFormat3 GetDefaultResultFormat(Repository repository)
        {
            ResultFormat3 rf = new ResultFormat3();

            rf.displayName = repository.repositoryName;
            rf.showMainIcon = false;
            rf.showMagnaTxtViewIcon = false;

            rf.GridColumns.Clear();
            rf.ItemColumns.Clear();

            if (repository.repositoryFieldList.Contains("docnumber"))
            {
                rf.NodeCaptionColumnname = "docnumber";
            }
            else if (repository.tableName.ToUpper() == "VIEW_GENDOC")
            {
                rf.NodeCaptionColumnname = "originaldocnumber";
            }
            else
            {
                rf.NodeCaptionColumnname = repository.FirstPrimaryKey.ColumnName;
            }


            foreach (RepositoryField rff in repository.repositoryFieldList)
            {
                GridColumn3 gc = null;
                ItemColumn3 ic = null;
                GetItemGridColumns(rff, out ic, out gc);
                rf.GridColumns.Add(gc);
                rf.ItemColumns.Add(ic);
            }

            return rf;
        }

        /// <summary>
        /// Both columns copy the field's ColumnName as caption and data field, along with its field
        /// id, left alignment, Text type and width "150". Only the grid column of a field named
        /// exactly "docnumber" gets sortOrder "desc".
        /// </summary>
        public static void GetItemGridColumns(RepositoryField field, out ItemColumn3 ic, out GridColumn3 gc)
        {
            gc = new GridColumn3();
            gc.Align = Align2.Left;
            gc.Caption = field.ColumnName;
            gc.DataField = field.ColumnName;
            gc.RepositoryFieldID = field.RepositoryFieldID;

            // the admin is responsible to attach the RefDomain to this repositoryfield if the columntype is date/datetime
            gc.Type = ColumnType2.Text;
            gc.Width = "150";

            if (gc.DataField == "docnumber")
            {
                gc.sortOrder = "desc";
            }

            ic = new ItemColumn3();
            ic.Align = Align2.Left;
            ic.Caption = field.ColumnName;
            ic.DataField = field.ColumnName;
            ic.RepositoryFieldID = field.RepositoryFieldID;

            ic.Type = ColumnType2.Text;
            ic.Width = "150";

        }




        #region IComponent Members

        public int RepositoryID
        {
            get { return repositoryID; }
            set { repositoryID = value; }
        }

        public int HierarchyLevelID
        {
            get { return hierarchyLevelID; }
            set { hierarchyLevelID = value; }
        }

        public string ComponentID
        {
            get { return componentID; }
            set { componentID = value; }
        }

        /// <summary>
        /// Neither is serialized: InternalID always reads "" and ID always reads 0, and any
        /// assignment is discarded.
        /// </summary>
        [XmlIgnore]
        public string InternalID { get { return ""; } set { } }

        [XmlIgnore]
        public int ID { get { return 0; } set { } }

        /// <summary>
        /// Creates an empty list on first read, so callers and RemoveDependency never get null.
        /// Assigning null makes the next read create a fresh list.
        /// </summary>
        public DependentObjectList DependentObjects
        {
            get
            {
                if (dependentObjects == null)
                {
                    dependentObjects = new DependentObjectList();
                }
                return dependentObjects;
            }
            set { dependentObjects = value; }
        }

        /// <summary>
        /// Passes the list through the getter, so it exists before the static
        /// DependentObjectList.RemoveDependency receives it along with this as the owner.
        /// </summary>
        public bool RemoveDependency(IComponent component)
        {
            return DependentObjectList.RemoveDependency(DependentObjects, component, this);
        }

        #endregion
    }
    #endregion
}
