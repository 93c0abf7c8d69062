/*
 * Defines plain data holders for building SQL searches: per-level field mappings with a repository
 * and id prefix, command parameters with shortened names, and a trace record that captures a query
 * text with its parameters for display. FlatSQLLevelInfo and TraceInfo are mutable and filled
 * through setters or Set, while CmdParameterInfo is fixed by its constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nornenia.DB;
using Nornenia;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using HierarchyCommon;

namespace workplace.searchenginemodule
{



    public class FlatSQLLevelInfo
    {

        HierarchyModule.HierarchyLevel _Level;
        Dictionary<string, SQLFieldInfo> _FieldIndexes;

        Repository _Repository;

        String _EidPrefix;

        public FlatSQLLevelInfo()
        {
        }

        public HierarchyModule.HierarchyLevel Level { 
            get { return _Level; } 
            set { _Level = value; } 
        }

        public Dictionary<string, SQLFieldInfo> FieldIndexes { 
            get { return _FieldIndexes; } 
            set 
            {
                _FieldIndexes = value;
            }
        }

        public Repository Repository
        {
            get { return _Repository; }
            set { _Repository = value; }
        }


        public string EidPrefix
        {
            get
            {
                return _EidPrefix;
            }
            set
            {
                _EidPrefix = value;
            }
        }
    }


    [System.Diagnostics.DebuggerDisplay("ParameterName={ParameterName} ParameterValue={ParameterValue}")]
    public struct CmdParameterInfo
    {
        public string FullParameterName;
        string _ParameterName;
        FieldType _FieldType;
        int _MaxLength;
        object _ParameterValue;

        public CmdParameterInfo(string parameterName, FieldType fieldType, object parameterValue)
        {
            FullParameterName = parameterName;
            // Replace strips every occurrence, not only a leading one, so "@inParamAge" and
            // "@ParamAge" both become "Age"; FullParameterName keeps the original text, and a null
            // name throws NullReferenceException here.
            string name = parameterName.Replace("@inParam", "").Replace("@Param", "");
            _ParameterName = name;
            _FieldType = fieldType;
            _MaxLength = 0;
            _ParameterValue = parameterValue;
        }


        public string ParameterName { get { return _ParameterName; } }

        public FieldType FieldType { get { return _FieldType; } }

        public int MaxLength { get { return _MaxLength; } }

        public object ParameterValue { get { return _ParameterValue; } }

    }

    public class TraceInfo
    {
        /// <summary>
        /// A const of a class type can only be null, so NotUsed is just a named null TraceInfo.
        /// </summary>
        public const TraceInfo NotUsed = null;
        public string Info;
        public List<CmdParameterInfo> Parameter;

        public TraceInfo() { }

        public void Set(string info, IList<CmdParameterInfo> parameterInfos)
        {
            this.Info = info;
            // Copies the items, so later changes to the caller's list don't alter the trace; a
            // null list makes the List constructor throw ArgumentNullException.
            this.Parameter = new List<CmdParameterInfo>(parameterInfos);
        }

        public override string ToString()
        {
            System.Text.StringBuilder inner = new StringBuilder("Info:" + Info);

            // Parameter stays null until Set is called, which yields the "No Params" text.
            if (Parameter != null)
            {
                for (int i = 0; i < Parameter.Count; i++)
                {
                    // Entries are appended with no separator, e.g. "Info:qParam[0] Name:Age
                    // Value:5Param[1] ...".
                    inner.Append(string.Format("Param[{0}] Name:{1} Value:{2}", i, Parameter[i].ParameterName, Parameter[i].ParameterValue));
                }
            }
            else
            {
                inner.Append(string.Format("No Params"));
            }

            return inner.ToString();
        }
    }
}
