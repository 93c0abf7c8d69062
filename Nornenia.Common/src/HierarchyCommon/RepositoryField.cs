/*
 * Gives a repository field component identity and dependency tracking, and builds its InternalID
 * from the repository internal ID and the column name joined by '+'. RepositoryFieldList finds
 * fields by column name without regard to case and builds comma-separated column lists for a SQL
 * SELECT clause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.API.Loader;
using System.Xml.Serialization;

namespace HierarchyCommon
{
    [Serializable]
    public partial class RepositoryField : AbstractRepositoryField, IComponent
    {
        private DependentObjectList dependentObjects = null;

        public RepositoryField()
        {
        }

        /// <summary>
        /// XmlIgnore keeps this out of the XML; the value itself is stored in RepositoryFieldID.
        /// </summary>
        [XmlIgnore]
        public int ID
        {
            get { return this.RepositoryFieldID; }
            set { this.RepositoryFieldID = value; }
        }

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

        public bool RemoveDependency(IComponent component)
        {
            // Unlike the archive unit component, this hands off to the shared helper without first
            // checking that the component is in the list.
            return (DependentObjectList.RemoveDependency(this.DependentObjects, component, this));
        }

        [XmlAttribute]
        public string InternalID
        {
            get
            {
                // For example, "R1" and "AMOUNT" give "R1+AMOUNT"; a null RepositoryInternalID
                // gives "+AMOUNT", because concatenation treats null as empty.
                return RepositoryInternalID + "+" + ColumnName;
            }
            set
            {
                // Only the first two tokens are used, so "a+b+c" sets the column to "b". A value
                // without '+' changes only ColumnName and keeps the current RepositoryInternalID.
                // A null value throws here.
                if (value.Contains("+"))
                {
                    var tokens = value.Split('+');
                    this.RepositoryInternalID = tokens[0];
                    this.ColumnName = tokens[1];
                }
                else
                {
                    this.ColumnName = value;
                }
            }
        }
        [XmlAttribute]
        public string RepositoryInternalID { get; set; }
    }

    [Serializable]
    public class RepositoryFieldList : List<RepositoryField>
    {
        public RepositoryFieldList():base()
        {}
        public new RepositoryField this[int index]
        {
            get { return base[index];}
            set { base[index] = value; }
        }
        public RepositoryField this[string columnName]
        {
            get
            {
                // If several fields share a name that differs only in case, the first one wins;
                // null is returned when none match.
                return this.FirstOrDefault(c => String.Equals(c.ColumnName, columnName, 
					StringComparison.InvariantCultureIgnoreCase));
            }
        }
        public bool Contains(string columnName)
        {
            return this[columnName] != null;
        }

        // Create the SQL select clause (without FROM and WHERE) necessary for the current list of fields
        public string GetFieldsSQLSelectClause(string strAlias)
        {
            string junk1;
            string junk2;

            // The outer list is discarded; only the alias-prefixed inner list is returned.
            GetFieldsSQLSelectClause(strAlias, out junk1, out junk2);

            return junk1;
        }

        public void GetFieldsSQLSelectClause(string strAlias, out string innerFieldList, out string outerFieldList)
        {
            innerFieldList = "";
            outerFieldList = "";

            foreach (RepositoryField field in this)
            {
                // The separator is added only after the first field. An empty list leaves both
                // outputs as "".
                if (innerFieldList != "")
                {
                    innerFieldList += ",";
                    outerFieldList += ",";
                }

                // With alias "t" and fields A and B, the inner list is "t.A,t.B" and the outer
                // list is "A,B". A blank or whitespace alias adds no prefix, and a null alias
                // throws on Trim.
                if (strAlias.Trim() == "")
                    innerFieldList += field.ColumnName;
                else
                    innerFieldList += strAlias + "." + field.ColumnName;

                outerFieldList += field.ColumnName;
            }
        }
    }
}
