/*
 * Generates DDL text for one table or view in two dialects: Oracle (anonymous PL/SQL blocks and
 * CREATE/ALTER statements) and SQL Server. The input is a name, a source database type and a list
 * of ColumnStructure entries. When dbType differs from the target dialect, the create and alter
 * builders first convert columns with the two static Convert methods. They then render each column
 * with the matching column builder and join the pieces. Several builders set dbType to the target
 * dialect for the call and restore it afterwards, so a read of dbType during such a call sees the
 * temporary value. GetDifferingColumns and Equals compare two structures column by column through
 * List.Contains, which relies on ColumnStructure's own equality; every method only returns strings
 * and executes nothing.
 */
using Nornenia.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace HierarchyCommon
{

    /// <summary>
    /// Marked serializable; XmlSerializer writes Name and DbType as attributes and the public
    /// Columns, IsTable and IsView properties as child elements.
    /// </summary>
    [Serializable()]

    public class TableStructure
    {
        /// <summary>
        /// Table or view name, pasted unquoted into every generated statement; starts as an empty
        /// string.
        /// </summary>
        private string name;
        /// <summary>
        /// Dialect the stored column types are written in; it decides whether a builder converts
        /// columns before rendering. Starts as Undefined, which is not SQLServer, so the SQL Server
        /// builders then convert from Oracle types.
        /// </summary>
        private Nornenia.DB.DatabaseType dbType;
        /// <summary>
        /// Column definitions in declared order; the generated column lists keep this order.
        /// </summary>
        private List<ColumnStructure> columns;

        /// <summary>
        /// Starts with an empty column list so callers can append to Columns without a null check.
        /// </summary>
        public TableStructure()
        {
            this.columns = new List<ColumnStructure>();
            this.dbType = DatabaseType.Undefined;
            this.name = "";
        }

        [XmlAttribute]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [XmlAttribute]
        public Nornenia.DB.DatabaseType DbType
        {
            get { return this.dbType; }
            set { this.dbType = value; }
        }

        public List<ColumnStructure> Columns
        {
            get { return this.columns; }
            set { this.columns = value; }
        }

        /// <summary>
        /// Not read by any builder in this class; the caller picks the table or view drop method.
        /// </summary>
        public bool IsTable { get; set; }
        public bool IsView { get; set; }

        /// <summary>
        /// Drops only the table, unless a name containing SEQ_PARENTTABLE adds the trigger and
        /// sequence drops.
        /// </summary>
        public string GetOraDropTableDDLCommand()
        {
            return GetOraDropTableDDLCommand(false, false);
        }

        public string GetOraDropTableDDLCommand(bool dropTriggerAndSeq)
        {
            return GetOraDropTableDDLCommand(dropTriggerAndSeq, false);
        }

        /// <summary>
        /// Produces a series of anonymous PL/SQL blocks, each running one DROP through EXECUTE
        /// IMMEDIATE, swallowing the one SQLCODE it lists and re-raising every other error. The
        /// order is history table, then trigger and sequence, then the table itself.
        /// </summary>
        public string GetOraDropTableDDLCommand(bool dropTriggerAndSeq, bool includeTaskHistoryTable)
        {
            string dropTableHistoryTable = "";
            if (includeTaskHistoryTable)
            {
                dropTableHistoryTable += "BEGIN\n";
                // The history table is the table name with an _H suffix, e.g. ORDERS gives
                // ORDERS_H.
                dropTableHistoryTable += "\tEXECUTE IMMEDIATE 'DROP TABLE " + this.Name + "_H';\n";
                dropTableHistoryTable += "EXCEPTION\n";
                dropTableHistoryTable += "  WHEN OTHERS THEN\n";
                dropTableHistoryTable += "    IF SQLCODE != -942 THEN\n";
                dropTableHistoryTable += "      RAISE;\n";
                dropTableHistoryTable += "    END IF;\n";
                dropTableHistoryTable += "END;\n";
            }

            string dropTriggerAndSeqCmd = "";
            // A name containing SEQ_PARENTTABLE in any letter case forces the trigger and sequence
            // drops even when the flag is false. The object names are Tgr_ and Seq_ followed by
            // the table name, matching the trigger name GetOraCreateTableDDLCommand writes.
            if (this.Name.ToUpper().Contains("SEQ_PARENTTABLE") | dropTriggerAndSeq)
            {
                dropTriggerAndSeqCmd += "BEGIN\n";
                dropTriggerAndSeqCmd += "\tEXECUTE IMMEDIATE 'DROP TRIGGER Tgr_" + this.Name + "';\n";
                dropTriggerAndSeqCmd += "EXCEPTION\n";
                dropTriggerAndSeqCmd += "  WHEN OTHERS THEN\n";
                dropTriggerAndSeqCmd += "    IF SQLCODE != -4080 THEN\n";
                dropTriggerAndSeqCmd += "      RAISE;\n";
                dropTriggerAndSeqCmd += "    END IF;\n";
                dropTriggerAndSeqCmd += "END;\n";
                dropTriggerAndSeqCmd += "BEGIN\n";
                dropTriggerAndSeqCmd += "\tEXECUTE IMMEDIATE 'DROP SEQUENCE Seq_" + this.Name + "';\n";
                dropTriggerAndSeqCmd += "EXCEPTION\n";
                dropTriggerAndSeqCmd += "  WHEN OTHERS THEN\n";
                dropTriggerAndSeqCmd += "    IF SQLCODE != -2289 THEN\n";
                dropTriggerAndSeqCmd += "      RAISE;\n";
                dropTriggerAndSeqCmd += "    END IF;\n";
                dropTriggerAndSeqCmd += "END;\n";
            }

            // Placeholders 0 and 1 take the prepared blocks and 3 takes the table name, so the
            // table's own block always comes last.
            return string.Format("{0}{1}BEGIN " + Environment.NewLine +
                "   EXECUTE IMMEDIATE 'DROP TABLE  {3}';" + Environment.NewLine +
                "EXCEPTION" + Environment.NewLine +
                "  WHEN OTHERS THEN" + Environment.NewLine +
                "    IF SQLCODE != -942 THEN" + Environment.NewLine +
                "      RAISE;" + Environment.NewLine +
                "    END IF;" + Environment.NewLine +
                "END;" + Environment.NewLine,
                dropTableHistoryTable, dropTriggerAndSeqCmd,
                Environment.NewLine,
                this.Name);
        }

        /// <summary>
        /// Uses the same block layout as the table drop with both prefix parts empty, giving a
        /// single DROP VIEW block that ignores the same SQLCODE.
        /// </summary>
        public string GetOraDropViewDDLCommand()
        {
            string dropTableHistoryTable = "";
            string dropTriggerAndSeqCmd = "";

            return string.Format("{0}{1}BEGIN " + Environment.NewLine +
                "   EXECUTE IMMEDIATE 'DROP VIEW  {3}';" + Environment.NewLine +
                "EXCEPTION" + Environment.NewLine +
                "  WHEN OTHERS THEN" + Environment.NewLine +
                "    IF SQLCODE != -942 THEN" + Environment.NewLine +
                "      RAISE;" + Environment.NewLine +
                "    END IF;" + Environment.NewLine +
                "END;" + Environment.NewLine,
                dropTableHistoryTable, dropTriggerAndSeqCmd,
                Environment.NewLine,
                this.Name);
        }

        /// <summary>
        /// Adds no primary-key trigger, though a table whose name contains SEQ_PARENTTABLE still
        /// gets its Gid trigger.
        /// </summary>
        public string GetOraCreateTableDDLCommand()
        {
            return GetOraCreateTableDDLCommand(false);
        }

        /// <summary>
        /// Builds an Oracle CREATE TABLE statement. If the table is not already Oracle, each column
        /// is converted from SQL Server. dbType is set to Oracle only for the duration of the
        /// call and then restored, so this instance keeps its original dbType.
        /// </summary>
        public string GetOraCreateTableDDLCommand(bool createTriggerAndSeq)
        {
            // Works on a separate list so converted copies never replace the stored columns.
            List<ColumnStructure> localcolumns = new List<ColumnStructure>();
            Nornenia.DB.DatabaseType tempDBtype = this.dbType;
            if (this.dbType.IsOracle())
            {
                localcolumns.AddRange(this.columns);
            }
            else
            {
                // The temporary Oracle setting is put back just before the method returns.
                this.dbType = Nornenia.DB.DatabaseType.Oracle;

                foreach (ColumnStructure column in this.columns)
                {
                    // Each conversion creates a new ColumnStructure, e.g. a SQL Server NVARCHAR of
                    // length 100 becomes NVARCHAR2 with length 100.
                    localcolumns.Add(ConvertSQLDataTypeToORA(column));
                }
            }

            // {1} receives the joined column definitions and {2} the trigger text, which follows
            // the CREATE TABLE statement on its own line.
            string baseCmd = "CREATE TABLE " + this.Name + " ({1});" + Environment.NewLine + "{2}";

            string ColumnCMD = "";
            string PrimaryKeyCmd = "";

            foreach (ColumnStructure column in localcolumns)
            {
                if (!String.IsNullOrEmpty(ColumnCMD))
                {
                    ColumnCMD += ",";
                }
                // Passing null as localCS makes every column spell out NULL or NOT NULL.
                ColumnCMD += GeOraColumnDDL(column, null);
                // Each primary-key column overwrites PrimaryKeyCmd, so only the last one seen ends
                // up in the constraint.
                if (column.PrimaryKey)
                {
                    string prime = this.Name;
                    // The name is cut to 27 characters, so with the PK_ prefix the constraint name
                    // is at most 30 characters; e.g. a 35-character name keeps its first 27.
                    if (prime.Length > 27)
                    {
                        prime = prime.Substring(0, 27);
                    }
                    PrimaryKeyCmd = String.Format(",CONSTRAINT PK_{0} PRIMARY KEY ({1})" + Environment.NewLine, prime, column.Name);
                }
            }

            // The constraint text starts with a comma, so it attaches directly after the last
            // column definition.
            ColumnCMD += PrimaryKeyCmd;

            string seqAndTriggerCMD = "";
            // A name containing SEQ_PARENTTABLE gets a BEFORE INSERT trigger that fills a Gid
            // column from Seq_<Name>.NEXTVAL when Gid is null or 0.
            if (this.Name.ToUpper().Contains("SEQ_PARENTTABLE"))
            {
                seqAndTriggerCMD += "CREATE OR REPLACE TRIGGER Tgr_" + this.Name + Environment.NewLine;
                seqAndTriggerCMD += "Before INSERT ON " + this.Name + Environment.NewLine + "for each row" + Environment.NewLine + "BEGIN" + Environment.NewLine;
                seqAndTriggerCMD += "if :new.Gid is null or :new.Gid=0 then" + Environment.NewLine + "select Seq_" + this.Name + ".NEXTVAL" + " INTO :new.Gid FROM dual;" + Environment.NewLine +
                                 "end if; " + Environment.NewLine + "END;";
            }

            // With the flag set, the trigger is rebuilt for the first primary-key column in the
            // stored Columns. The assignment replaces any SEQ_PARENTTABLE trigger text instead of
            // adding to it, and the break stops at that first primary key.
            if (createTriggerAndSeq)
            {
                foreach (ColumnStructure column in this.Columns)
                {
                    if (column.PrimaryKey)
                    {
                        seqAndTriggerCMD = "CREATE OR REPLACE TRIGGER Tgr_" + this.Name + Environment.NewLine;
                        seqAndTriggerCMD += "Before INSERT ON " + this.Name + Environment.NewLine + "for each row" + Environment.NewLine + "BEGIN" + Environment.NewLine;
                        seqAndTriggerCMD += "if :new." + column.Name + " is null or :new." + column.Name + "=0 then" + Environment.NewLine + "select Seq_" + this.Name + ".NEXTVAL" + " INTO :new." + column.Name + " FROM dual;" + Environment.NewLine +
                                         "end if; " + Environment.NewLine + "END;";
                        break;
                    }
                }
            }

            // Placeholder 1 takes the column list and placeholder 2 the trigger text.
            baseCmd = string.Format(baseCmd, Environment.NewLine, ColumnCMD, seqAndTriggerCMD);
            // Restores the type saved before conversion; when the table was already Oracle, this
            // writes back the same value.
            this.dbType = tempDBtype;

            return baseCmd;
        }

        /// <summary>
        /// localCS is the existing version of the column; when given, its Nullable decides whether
        /// the nullability clause is repeated.
        /// </summary>
        public string GeOraColumnDDL(ColumnStructure cs, ColumnStructure localCS)
        {
            return GeOraColumnDDL_Internal(cs, localCS, false);
        }

        public string GeOraColumnVariableDDL(ColumnStructure cs)
        {
            return GeOraColumnDDL_Internal(cs, null, true);
        }

        /// <summary>
        /// Renders one Oracle column as name, type, optional size, DEFAULT and NULL clause, in that
        /// order. OraDataType is compared exactly as stored, so the size rules match only
        /// upper-case type names.
        /// </summary>
        public string GeOraColumnDDL_Internal(ColumnStructure cs, ColumnStructure localCS, bool isVariable)
        {
            string colCmd = "";
            // A computed column with an Oracle definition becomes "Name AS expr" and skips every
            // other clause. A computed column without one falls through and is rendered like a
            // regular column.
            if (cs.IsComputed)
            {
                if (!string.IsNullOrEmpty(cs.ComputedColumnDefinitionORA))
                {
                    // Each opening square bracket in the expression is replaced by a space before
                    // it is appended.
                    colCmd = cs.Name + string.Format(" AS {0}", cs.ComputedColumnDefinitionORA.Replace("[", " "));
                    return colCmd;
                }
            }

            colCmd += cs.Name + " " + cs.OraDataType;

            // Character types take their length, e.g. VARCHAR2 with DataLength 50 gives
            // "VARCHAR2(50)".
            if (cs.OraDataType == "VARCHAR2" || cs.OraDataType == "CHAR" || cs.OraDataType == "NVARCHAR2")
            {
                colCmd += "(" + cs.DataLength.ToString() + ")";
            }
            else if (cs.OraDataType == "NUMBER" || cs.OraDataType == "BINARY_FLOAT" || cs.OraDataType == "BINARY_DOUBLE")
            {
                // DataLength is converted to Int32, so a fractional or out-of-range value is
                // rounded or throws here. Only NUMBER with a length set takes a size.
                if (cs.OraDataType == "NUMBER" && cs.DataLength > 0)
                {
                    // e.g. NUMBER with DataLength 10 gives "NUMBER(10)".
                    colCmd += "(" + System.Convert.ToInt32(cs.DataLength).ToString() + ")";
                }
            }
            else if (cs.OraDataType == "DECIMAL")
            {
                // A precision or scale of -99999 is left out of the parentheses; precision 10 and
                // scale 2 give "DECIMAL(10,2)".
                if (cs.DataPrecision == -99999)
                {
                    colCmd += "(";
                }
                else
                {
                    colCmd += "(" + cs.DataPrecision.ToString();
                }
                if (cs.DataScale == -99999)
                {
                    colCmd += ")";
                }
                else
                {
                    colCmd += "," + cs.DataScale.ToString() + ")";
                }
            }
            else if (cs.OraDataType == "FLOAT")
            {
                // FLOAT gets a precision only when it is not -99999, e.g. 53 gives "FLOAT(53)".
                if (cs.DataPrecision != -99999)
                {
                    colCmd += "(" + cs.DataPrecision.ToString() + ")";
                }
            }

            // The default text is pasted as is, so it must already be valid Oracle;
            // ConvertSQLDataTypeToORA maps a (getdate()) default to SYSDATE.
            if (!String.IsNullOrEmpty(cs.ColumnDefault))
            {
                colCmd += " DEFAULT " + cs.ColumnDefault;
            }

            // When an existing column is given, the clause appears only if nullability changed;
            // e.g. modifying a column that stays NOT NULL produces no NOT NULL clause.
            if (localCS == null || cs.Nullable != localCS.Nullable)
            {
                if (cs.Nullable == true)
                {
                    colCmd += " NULL";
                }
                else
                {
                    colCmd += " NOT NULL";
                }
            }

            return colCmd;
        }

        /// <summary>
        /// The type is set to Oracle only for the duration of the call and then restored, so this
        /// instance keeps its original dbType. This matches GetOraCreateTableDDLCommand.
        /// </summary>
        public string GetOraCreateColumnDDLCommand(ColumnStructure column)
        {
            // A non-Oracle table's column is converted to a new Oracle copy; the caller's column
            // object is left as it was.
            ColumnStructure convertedColumn = null;
            if (this.dbType.IsOracle())
            {
                convertedColumn = column;
            }
            else
            {
                convertedColumn = ConvertSQLDataTypeToORA(column);
            }

            Nornenia.DB.DatabaseType tempDBtype = this.dbType;
            this.dbType = Nornenia.DB.DatabaseType.Oracle;
            // The Oracle ADD wraps the definition in parentheses, e.g. "ALTER TABLE T ADD (C
            // NUMBER NOT NULL)".
            string retVal = "ALTER TABLE " + Name + " ADD (" + this.GeOraColumnDDL(convertedColumn, null) + ")" + Environment.NewLine;
            this.dbType = tempDBtype;
            return retVal;
        }

        /// <summary>
        /// localCS is the column as it currently stands; it lets the rendered definition leave out
        /// an unchanged NULL clause.
        /// </summary>
        public string GetOraModifyColumnDDLCommand(ColumnStructure column, ColumnStructure localCS)
        {
            ColumnStructure convertedColumn = null;
            if (this.dbType.IsOracle())
            {
                convertedColumn = column;
            }
            else
            {
                convertedColumn = ConvertSQLDataTypeToORA(column);
            }

            Nornenia.DB.DatabaseType tempDBtype = this.dbType;
            this.dbType = Nornenia.DB.DatabaseType.Oracle;

            string retVal = "ALTER TABLE " + Name + " MODIFY (" + this.GeOraColumnDDL(convertedColumn, localCS) + ")" + Environment.NewLine;
            this.dbType = tempDBtype;
            return retVal;
        }

        public string GetOraDropColumnDDLCommand(ColumnStructure column)
        {
            // Uses only the column name, so no type conversion is involved.
            return "ALTER TABLE " + Name + " DROP (" + column.Name + ")" + Environment.NewLine;
        }

        /// <summary>
        /// When the flag is true, the history table "_H" is dropped first. The table's
        /// statement has no trailing semicolon.
        /// </summary>
        public string GetSqlDropTableDDLCommand(bool IncludeTaskHistoryTable)
        {
            // e.g. with the flag set and Name T, the result is a newline, "DROP table T_H; ", a
            // newline, then "DROP TABLE T ".
            return string.Format("{0}{1}DROP TABLE {2} ",
                Environment.NewLine, IncludeTaskHistoryTable ? "DROP table " + Name + "_H; " + Environment.NewLine : "", Name);
        }

        /// <summary>
        /// Unlike the flagged overload, this one ends in a semicolon and newline and never drops a
        /// history table.
        /// </summary>
        public string GetSqlDropTableDDLCommand()
        {
            return string.Format("{0}DROP table {1}; " + Environment.NewLine,
                Environment.NewLine, Name);
        }

        /// <summary>
        /// Same shape as the parameterless table drop, using VIEW; nothing checks whether the named
        /// object really is a view.
        /// </summary>
        public string GetSqlDropViewDDLCommand()
        { return string.Format("{0}DROP view {1}; " + Environment.NewLine,
                Environment.NewLine, Name);
        }

        /// <summary>
        /// Builds a SQL Server CREATE TABLE statement. Columns with duplicate names keep only their
        /// first occurrence. Columns not already SQL Server are converted from Oracle. As in the
        /// Oracle builder, dbType is not changed.
        /// </summary>
        public string GetSqlCreateTableDDLCommand()
        {
            // Name matching is ordinal and case sensitive, so columns named ID and Id are both
            // kept.
            List<ColumnStructure> localcolumns = new List<ColumnStructure>();
            List<String> columnnames = new List<String>();

            // Exact SQLServer check: Undefined and Oracle types both go through the Oracle-to-SQL
            // conversion.
            if (this.dbType == Nornenia.DB.DatabaseType.SQLServer)
            {
                foreach (ColumnStructure column in this.columns)
                {
                    if (!columnnames.Contains(column.Name))
                    {
                        localcolumns.Add(column);
                    }
                    columnnames.Add(column.Name);
                }
            }
            else
            {
                foreach (ColumnStructure column in this.columns)
                {
                    if (!columnnames.Contains(column.Name))
                    {
                        // Every case, including default, converts, so the base type does not
                        // change the outcome here.
                        switch (column.ColBaseType)
                        {
                            case ColumnStructure.BaseType.Number:
                            case ColumnStructure.BaseType.Decimal:
                            case ColumnStructure.BaseType.Double:
                            case ColumnStructure.BaseType.String:
                            default:
                                localcolumns.Add(ConvertOraDataTypeToSQL(column));
                                break;
                        }
                    }
                    columnnames.Add(column.Name);
                }
            }

            // {1} receives the column list; no statement terminator is appended.
            string baseCMD = "CREATE TABLE " + this.Name + " " + Environment.NewLine +
            "({1})";

            string ColumnCMD = "";
            string PrimaryKeyCmd = "";

            foreach (ColumnStructure column in localcolumns)
            {
                if (!String.IsNullOrEmpty(ColumnCMD))
                {
                    ColumnCMD += ",";
                }
                // GetSqlColumnDDL renders each column with its DEFAULT, IDENTITY and NULL clauses.
                ColumnCMD += GetSqlColumnDDL(column);
                // As in the Oracle builder, the last primary-key column overwrites earlier ones,
                // and the table name is cut to 27 characters before PK_ is prefixed.
                if (column.PrimaryKey)
                {
                    string prime = this.Name;
                    if (prime.Length > 27)
                    {
                        prime = prime.Substring(0, 27);
                    }
                    PrimaryKeyCmd = String.Format(",CONSTRAINT PK_{0} PRIMARY KEY ({1})" + Environment.NewLine, prime, column.Name);
                }
            }
            ColumnCMD += PrimaryKeyCmd;
            baseCMD = String.Format(baseCMD, Environment.NewLine, ColumnCMD);

            return baseCMD;
        }

        public string GetSqlColumnDDL(ColumnStructure cs)
        {
            return GetSqlColumnDDL_Internal(cs, false);
        }

        public string GetSqlColumnVariableDDL(ColumnStructure cs)
        {
            return GetSqlColumnDDL_Internal(cs, true);
        }

        /// <summary>
        /// Renders one SQL Server column. isVariable drops DEFAULT, IDENTITY and the nullability
        /// clause, leaving only name, type and size.
        /// </summary>
        private string GetSqlColumnDDL_Internal(ColumnStructure cs, bool isVariable)
        {
            string colCmd = "";

            // Identity is detected in the stored type text, e.g. "int identity(1,1)" upper-cases
            // to "INT IDENTITY(1,1)". The clause is written again further down from IdentitySeed
            // and IdentityIncrement.
            bool isIndentity = cs.SqlDataType.ToUpper().Contains("IDENTITY(");
            // Only those two exact identity texts are removed from the type; any other seed or
            // increment stays in the type string.
            string type = cs.SqlDataType.ToUpper().Replace("IDENTITY(1,1)", "").Replace("IDENTITY(1,5)", "");

            // A computed column is returned as "Name AS expr", followed by PERSISTED when
            // IsPersisted, and skips the size, default and identity steps.
            if (cs.IsComputed)
            {
                colCmd = cs.Name + " AS " + cs.ComputedColumnDefinition + (cs.IsPersisted ? "  PERSISTED " : "");
                return colCmd;
            }

            colCmd += cs.Name + " " + type;

            if (type == "VARCHAR" || type == "NVARCHAR")
            {
                // Lengths of 1073741823 or more become (max); e.g. 255 gives "VARCHAR(255)".
                if (cs.DataLength >= 1073741823)
                {
                    colCmd += "(max)";
                }
                else
                {
                    colCmd += "(" + cs.DataLength.ToString() + ")";
                }
            }
            else if (type == "INT" || type == "BIGINT")
            {
                // Integer types take no width in SQL Server.
            }
            else if (type == "DECIMAL" || type == "FLOAT")
            {
                // e.g. precision 18 and scale 4 give "DECIMAL(18,4)"; FLOAT goes through the same
                // path.
                if (cs.DataPrecision == -99999)
                {
                    colCmd += "(";
                }
                else
                {
                    colCmd += "(" + cs.DataPrecision.ToString();
                }
                if (cs.DataScale == -99999)
                {
                    colCmd += ")";
                }
                else
                {
                    colCmd += "," + cs.DataScale.ToString() + ")";
                }
            }
            else if (type == "REAL")
            {
                // REAL takes only a precision, and only when it is not -99999.
                if (cs.DataPrecision != -99999)
                {
                    colCmd += "(" + cs.DataPrecision.ToString() + ")";
                }
            }

            // Default text is pasted unchanged, so it must already be valid T-SQL.
            if (!String.IsNullOrEmpty(cs.ColumnDefault) && !isVariable)
            {
                colCmd += " DEFAULT " + cs.ColumnDefault;
            }

            if (!isVariable)
            {
                if (isIndentity)
                {
                    colCmd += " IDENTITY ";
                    // With increment 0 the bare IDENTITY keyword is written; otherwise seed and
                    // increment follow, e.g. seed 1 and increment 5 give "IDENTITY (1,5)".
                    if (cs.IdentityIncrement != 0)
                    {
                        colCmd += string.Format("({0},{1})", cs.IdentitySeed,
                        cs.IdentityIncrement);
                    }
                }
                // Unlike the Oracle renderer, nullability is always spelled out for non-variable
                // output, since there is no existing column to compare with.
                if (cs.Nullable == true)
                {
                    colCmd += " NULL";
                }
                else
                {
                    colCmd += " NOT NULL";
                }
            }

            return colCmd;
        }

        /// <summary>
        /// Produces "ALTER TABLE Name ADD definition"; a column that is not SQL Server is first
        /// converted to a new SQL copy.
        /// </summary>
        public string GetSqlCreateColumnDDLCommand(ColumnStructure column)
        {
            ColumnStructure convertedColumn = null;
            if (this.dbType == Nornenia.DB.DatabaseType.SQLServer)
            {
                convertedColumn = column;
            }
            else
            {
                convertedColumn = ConvertOraDataTypeToSQL(column);
            }

            Nornenia.DB.DatabaseType tempDBtype = this.dbType;
            // dbType is SQLServer only around the render and is put back on the following line.
            this.dbType = Nornenia.DB.DatabaseType.SQLServer;
            string retVal = "ALTER TABLE " + Name + " ADD " + this.GetSqlColumnDDL(convertedColumn);
            this.dbType = tempDBtype;
            return retVal;
        }

        public string GetSqlModifyColumnDDLCommand(ColumnStructure column)
        {
            ColumnStructure convertedColumn = null;
            if (this.dbType == Nornenia.DB.DatabaseType.SQLServer)
            {
                convertedColumn = column;
            }
            else
            {
                convertedColumn = ConvertOraDataTypeToSQL(column);
            }

            Nornenia.DB.DatabaseType tempDBtype = this.dbType;
            this.dbType = Nornenia.DB.DatabaseType.SQLServer;

            // The full definition, including DEFAULT and IDENTITY when present, follows ALTER
            // COLUMN.
            string retVal = "ALTER TABLE " + Name + " ALTER COLUMN " + this.GetSqlColumnDDL(convertedColumn);
            this.dbType = tempDBtype;
            return retVal;
        }

        /// <summary>
        /// Uses only the column name; no terminator is appended.
        /// </summary>
        public string GetSqlDropColumnDDLCommand(ColumnStructure column)
        {
            return "ALTER TABLE " + Name + " DROP COLUMN " + column.Name;
        }

        /// <summary>
        /// Builds a new SQL Server column from an Oracle one and leaves the input unmodified. Name,
        /// sizes, nullability and the primary key flag are copied; default, computed and identity
        /// fields are not.
        /// </summary>
        public static ColumnStructure ConvertOraDataTypeToSQL(ColumnStructure oraColumn)
        {
            ColumnStructure sqlColumn = new ColumnStructure();
            sqlColumn.Name = oraColumn.Name;
            // OraDataType is blanked on the copy and SqlDataType is set by the switch below; an
            // Oracle type with no case leaves SqlDataType as the new instance has it.
            sqlColumn.OraDataType = "";
            sqlColumn.DataLength = oraColumn.DataLength;
            sqlColumn.DataPrecision = oraColumn.DataPrecision;
            sqlColumn.Nullable = oraColumn.Nullable;
            sqlColumn.PrimaryKey = oraColumn.PrimaryKey;
            sqlColumn.DataScale = oraColumn.DataScale;

            // Matching ignores letter case; a null OraDataType throws here.
            switch (oraColumn.OraDataType.ToUpper())
            {
                case "VARCHAR2":
                    sqlColumn.SqlDataType = "VARCHAR";
                    break;

                case "CHAR":
                    sqlColumn.SqlDataType = "CHAR";
                    break;

                case "NVARCHAR2":
                    sqlColumn.SqlDataType = "NVARCHAR";
                    break;

                case "NCHAR":
                    sqlColumn.SqlDataType = "NCHAR";
                    break;

                case "NUMBER":
                    // Integer NUMBERs map by precision: 10 to INT, 19 to BIGINT, 5 to SMALLINT, 3
                    // to TINYINT, 1 to BIT, and any other to DECIMAL, e.g. precision 12 with scale
                    // 0 becomes DECIMAL.
                    if (oraColumn.DataScale == 0)
                    {
                        if (oraColumn.DataPrecision == 10)
                        {
                            sqlColumn.SqlDataType = "INT";
                        }
                        else if (oraColumn.DataPrecision == 19)
                        {
                            sqlColumn.SqlDataType = "BIGINT";
                        }
                        else if (oraColumn.DataPrecision == 5)
                        {
                            sqlColumn.SqlDataType = "SMALLINT";
                        }
                        else if (oraColumn.DataPrecision == 3)
                        {
                            sqlColumn.SqlDataType = "TINYINT";
                        }
                        else if (oraColumn.DataPrecision == 1)
                        {
                            sqlColumn.SqlDataType = "BIT";
                        }
                        else
                        {
                            sqlColumn.SqlDataType = "DECIMAL";
                        }
                    }
                    else
                    {
                        if (oraColumn.DataPrecision == 19 && oraColumn.DataScale == 4)
                        {
                            sqlColumn.SqlDataType = "MONEY";
                        }

                        // e.g. precision 12 with scale 2 becomes DECIMAL, while a precision of 39
                        // or more, or a scale of -99999, gives FLOAT.
                        if (oraColumn.DataPrecision < 39 && oraColumn.DataScale != -99999)
                        {
                            sqlColumn.SqlDataType = "DECIMAL";
                        }
                        else
                        {
                            sqlColumn.SqlDataType = "FLOAT";
                        }
                    }
                    break;

                case "FLOAT":
                    sqlColumn.SqlDataType = "FLOAT";
                    // A precision outside 1 to 53, e.g. 126, is replaced by -99999, so the SQL
                    // renderer writes no precision number.
                    if (oraColumn.DataPrecision < 1 || oraColumn.DataPrecision > 53)
                    {
                        sqlColumn.DataPrecision = -99999;
                    }
                    break;

                case "BINARY_DOUBLE":
                    sqlColumn.SqlDataType = "FLOAT";
                    break;

                case "BINARY_FLOAT":
                    sqlColumn.SqlDataType = "FLOAT";
                    break;

                case "TIMESTAMP(0)":
                    sqlColumn.SqlDataType = "DATETIME";
                    break;

                // These timestamp forms get length and precision 18, while TIMESTAMP(0) keeps the
                // copied sizes.
                case "TIMESTAMP(6)":
                    sqlColumn.SqlDataType = "DATETIME";
                    sqlColumn.DataLength = 18;
                    sqlColumn.DataPrecision = 18;
                    break;

                case "TIMESTAMP":
                    sqlColumn.SqlDataType = "DATETIME";
                    sqlColumn.DataLength = 18;
                    sqlColumn.DataPrecision = 18;
                    break;

                // CLOB and NCLOB become VARCHAR and NVARCHAR with length 8000, which
                // GetSqlColumnDDL renders as "(8000)".
                case "CLOB":
                    sqlColumn.SqlDataType = "VARCHAR";
                    sqlColumn.DataLength = 8000;
                    sqlColumn.DataPrecision = 8000;
                    break;

                case "NCLOB":
                    sqlColumn.SqlDataType = "NVARCHAR";
                    sqlColumn.DataLength = 8000;
                    sqlColumn.DataPrecision = 8000;
                    break;

                case "BLOB":
                    sqlColumn.SqlDataType = "IMAGE";
                    break;
            }

            return sqlColumn;
        }

        /// <summary>
        /// Builds a new Oracle column from a SQL Server one. Nullability, primary key, default and
        /// computed definitions are copied, and sizes are rebuilt from zero: the type switch may
        /// set LOB values, then ColBaseType decides which source sizes carry over.
        /// </summary>
        public static ColumnStructure ConvertSQLDataTypeToORA(ColumnStructure sqlColumn)
        {
            ColumnStructure oraColumn = new ColumnStructure();
            oraColumn.Name = sqlColumn.Name;
            oraColumn.SqlDataType = "";
            oraColumn.Nullable = sqlColumn.Nullable;
            oraColumn.PrimaryKey = sqlColumn.PrimaryKey;

            // A default that reads (getdate()) after trimming and lower-casing becomes SYSDATE;
            // any other default is copied verbatim.
            if (sqlColumn.ColumnDefault != null)
            {
                oraColumn.ColumnDefault = sqlColumn.ColumnDefault;

                if (oraColumn.ColumnDefault.ToLower().Trim() == "(getdate())")
                {
                    oraColumn.ColumnDefault = "SYSDATE";
                }
            }

            oraColumn.PrimaryKey = sqlColumn.PrimaryKey;
            oraColumn.ComputedColumnDefinition = sqlColumn.ComputedColumnDefinition;
            oraColumn.ComputedColumnDefinitionORA = sqlColumn.ComputedColumnDefinitionORA;
            oraColumn.IsComputed = sqlColumn.IsComputed;

            // Resets all sizes, so a column whose base type is neither Number nor String ends with
            // 0 unless the type switch set a value.
            oraColumn.DataLength = oraColumn.DataPrecision = oraColumn.DataScale = 0;

            // Only the exact texts IDENTITY(1,1) and IDENTITY(1,5) are stripped before matching; a
            // type with no case leaves OraDataType as the new instance has it.
            string type = sqlColumn.SqlDataType.ToUpper().Replace("IDENTITY(1,1)", "").Replace("IDENTITY(1,5)", "");
            switch (type)
            {
                // Every VARCHAR becomes CLOB regardless of length; DataLength -99999 and precision
                // 4000 are set here, but a String base type overwrites DataLength below.
                case "VARCHAR":
                    oraColumn.OraDataType = "CLOB";
                    oraColumn.DataLength = -99999;
                    oraColumn.DataPrecision = 4000;
                    break;

                case "CHAR":
                    oraColumn.OraDataType = "CHAR";
                    break;

                case "NVARCHAR":
                    // e.g. NVARCHAR of length 3000 becomes NCLOB, while length 100 becomes
                    // NVARCHAR2.
                    if (sqlColumn.DataLength > 2000)
                    {
                        oraColumn.OraDataType = "NCLOB";
                        oraColumn.DataLength = -99999;
                        oraColumn.DataPrecision = 4000;
                    }
                    else
                    {
                        oraColumn.OraDataType = "NVARCHAR2";
                    }
                    break;

                case "NCHAR":
                    oraColumn.OraDataType = "NCHAR";
                    break;

                case "BIGINT":
                    oraColumn.OraDataType = "NUMBER";
                    break;

                case "INT":
                    oraColumn.OraDataType = "NUMBER";
                    break;

                case "SMALLINT":
                    oraColumn.OraDataType = "NUMBER";
                    break;

                case "TINYINT":
                    oraColumn.OraDataType = "NUMBER";
                    break;

                case "BIT":
                    oraColumn.OraDataType = "NUMBER";
                    break;

                case "MONEY":
                    oraColumn.OraDataType = "NUMBER";
                    break;

                case "SMALLMONEY":
                    oraColumn.OraDataType = "NUMBER";
                    break;

                case "DECIMAL":
                    oraColumn.OraDataType = "NUMBER";
                    break;

                case "FLOAT":
                    oraColumn.OraDataType = "FLOAT";
                    break;

                case "DATETIME":
                    oraColumn.OraDataType = "DATE";
                    break;

                case "SMALLDATETIME":
                    oraColumn.OraDataType = "DATE";
                    break;

                case "IMAGE":
                    oraColumn.OraDataType = "BLOB";
                    break;

                case "REAL":
                    oraColumn.OraDataType = "FLOAT";
                    break;

                // SQL_VARIANT and TEXT become LOBs with DataLength -99999; the Oracle renderer
                // writes no size for them, since it sizes only character, NUMBER, DECIMAL and
                // FLOAT types.
                case "SQL_VARIANT":
                    oraColumn.OraDataType = "CLOB";
                    oraColumn.DataLength = -99999;
                    break;

                case "TEXT":
                    oraColumn.OraDataType = "NCLOB";
                    oraColumn.DataLength = -99999;
                    break;
            }

            // A Number base type carries precision and scale over, a String base type carries the
            // length, and any other base type keeps what the type switch set.
            switch (sqlColumn.ColBaseType)
            {
                case ColumnStructure.BaseType.Number:
                    oraColumn.DataPrecision = sqlColumn.DataPrecision;
                    oraColumn.DataScale = sqlColumn.DataScale;
                    break;

                case ColumnStructure.BaseType.String:
                    oraColumn.DataLength = sqlColumn.DataLength;
                    // NVARCHAR2 and CHAR are capped at 2000, e.g. CHAR of length 5000 becomes CHAR
                    // with DataLength 2000.
                    if (oraColumn.OraDataType == "NVARCHAR2" || oraColumn.OraDataType == "CHAR")
                    {
                        if (sqlColumn.DataLength > 2000)
                        {
                            oraColumn.DataLength = 2000;
                        }
                    }
                    break;
            }

            return oraColumn;
        }

        /// <summary>
        /// Lists the columns of ts that this table lacks or holds in a different form, and sets
        /// ComparisonStatus on ts's own column objects. The returned list holds those original
        /// objects, not converted copies.
        /// </summary>
        public List<ColumnStructure> GetDifferingColumns(TableStructure ts)
        {
            List<ColumnStructure> cols = new List<ColumnStructure>();

            // When the names differ, the whole ts column list is returned and no status is set.
            if (ts.Name != this.Name)
            {
                cols.AddRange(ts.Columns);
            }
            else
            {
                foreach (ColumnStructure column in ts.Columns)
                {
                    ColumnStructure convertedColumn = column;

                    // ts columns are first converted into this table's dialect, so the match
                    // against Columns compares like with like; e.g. Oracle columns compared
                    // against a SQL Server table are converted to SQL.
                    if (ts.DbType != this.DbType)
                    {
                        if (this.DbType == Nornenia.DB.DatabaseType.SQLServer)
                        {
                            convertedColumn = ConvertOraDataTypeToSQL(column);
                        }
                        else
                        {
                            convertedColumn = ConvertSQLDataTypeToORA(column);
                        }
                    }

                    // A same-named local column with no equal column in Columns marks the incoming
                    // column Changed.
                    foreach (ColumnStructure localcolumn in this.Columns)
                    {
                        if (column.Name == localcolumn.Name)
                        {
                            if (!Columns.Contains(convertedColumn))
                            {
                                column.ComparisonStatus = ColumnComparisonStatus.Changed;
                                cols.Add(column);
                            }
                        }
                    }
                    // A column already added as Changed is skipped; otherwise a column with no
                    // equal local column is marked Missing. For example, with local {A} and
                    // incoming {A, B}, A is Changed if ColumnStructure equality tells its two
                    // versions apart, and B is Missing.
                    if (!Columns.Contains(convertedColumn))
                    {
                        if (!cols.Contains(column))
                        {
                            column.ComparisonStatus = ColumnComparisonStatus.Missing;
                            cols.Add(column);
                        }
                    }
                }
            }
            return cols;
        }

        /// <summary>
        /// Two structures are equal when their names match, their column counts match and each
        /// column of obj is found in this table by ColumnStructure equality. DbType, IsTable and
        /// IsView are not compared, and no type conversion happens.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TableStructure)
            {
                TableStructure ts = (TableStructure)obj;

                // The count check runs first, so tables with different column counts are unequal
                // without any scan.
                if (ts.Columns.Count == this.Columns.Count)
                {
                    if (ts.Name == this.Name)
                    {
                        foreach (ColumnStructure column in ts.Columns)
                        {
                            ColumnStructure convertedColumn = column;

                            if (!this.Columns.Contains(convertedColumn))
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
                return false;
            }
            return false;
        }
    }
}
