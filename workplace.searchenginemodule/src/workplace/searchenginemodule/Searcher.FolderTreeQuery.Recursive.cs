/*
 * Assembles SQL command text for searching a tree of hierarchy levels. It appends fragments read
 * from StringDecoder to a StringBuilder, along with table names, level names, key column names and
 * the text returned when values are bound on a NorneniaDBCommand. The small Append methods each
 * write one clause. PrepareCTEQuery composes them into SQL Server or Oracle layouts with a Folder
 * or Document shape, while PrepareMailboxesCmd writes a complete query of its own. Both prepare
 * methods end by assigning the built text to the command's CommandText, so the bound parameters
 * and the text that refers to them land on the same command.
 */
namespace workplace.searchenginemodule
{
    using App.Common;
    using HierarchyCommon;
    using HierarchyModule;
    using Nornenia.API;
    using Nornenia.DB; using static Nornenia.DB.DBAccess;
    using System;
    using System.Data;
    using System.Linq;
    using System.Text;
    using wpcommon;

    public partial class Searcher
    {
        public partial class FolderTreeQuery
        {
            /// <summary>
            /// Writes the FROM source for the recursive step of a Folder query: the recursive
            /// level's full table name, a separator fragment, then the level name, followed by an
            /// inner join whose condition is formatted with that level name and the first primary
            /// key column of the level's repository.
            /// </summary>
            public void AppendRecursiveFolderFromClause(StringBuilder sb)
            {
                sb.Append(this.RecursiveLevel.FullTableName);
                sb.Append(StringDecoder.ReadString(8818) + this.RecursiveLevel.LevelName);
                sb.Append(Searcher.INNER_JOIN);
                sb.Append(string.Format(StringDecoder.ReadString(37067), this.RecursiveLevel.LevelName, this.RecursiveLevel.Repository.FirstPrimaryKey.ColumnName));
            }

            /// <summary>
            /// Same layout as AppendRecursiveFolderFromClause; only the format string for the join
            /// condition differs, so Folder and Document queries join back on different conditions
            /// while using the same table and level name.
            /// </summary>
            public void AppendRecursiveDocFromClause(StringBuilder sb)
            {
                sb.Append(this.RecursiveLevel.FullTableName);
                sb.Append(StringDecoder.ReadString(8818) + this.RecursiveLevel.LevelName);
                sb.Append(Searcher.INNER_JOIN);
                sb.Append(string.Format(StringDecoder.ReadString(37134), this.RecursiveLevel.LevelName, this.RecursiveLevel.Repository.FirstPrimaryKey.ColumnName));
            }

            /// <summary>
            /// DocLevel.LevelName and MaxRetries are formatted straight into the text here, whereas
            /// PrepareMailboxesCmd and PrepareCTEQuery bind MaxRetries as a parameter.
            /// </summary>
            public void AppendAnchorWhereClause(StringBuilder sb)
            {
                sb.Append(string.Format(StringDecoder.ReadString(14355), this.DocLevel.LevelName, this.MaxRetries));
            }

            /// <summary>
            /// The opening fragment depends on the database: one for SQL Server and another for
            /// every other configuration.
            /// </summary>
            public void AppendAnchorFieldsABSQL(StringBuilder sb)
            {
                if (wpcommon.ConfigurationFileManager.IsMSSQL)
                {
                    sb.Append(StringDecoder.ReadString(35200));
                }
                else
                {
                    sb.Append(StringDecoder.ReadString(35133));
                }
                // Extra fields are written only for Folder queries. They are built from the first
                // entry of RecursiveFields, and First throws InvalidOperationException if that
                // sequence is empty.
                if (this.cteType == Searcher.FolderTreeQuery.CTEType.Folder)
                {
                    SQLFieldInfo info = this.RecursiveFields.First<SQLFieldInfo>();
                    // For a mailbox, the first and third slots carry MailboxLevel.LevelID.
                    // Otherwise fixed fragments take their place, while the second, fourth and
                    // closing parts still use the recursive field's LevelId.
                    if (this.IsMailbox)
                    {
                        sb.Append(string.Format(StringDecoder.ReadString(37201), this.MailboxLevel.LevelID));
                        sb.Append(string.Format(StringDecoder.ReadString(37262), info.LevelId));
                        sb.Append(string.Format(StringDecoder.ReadString(37317), this.MailboxLevel.LevelID));
                        sb.Append(string.Format(StringDecoder.ReadString(37378), info.LevelId));
                    }
                    else
                    {
                        sb.Append(StringDecoder.ReadString(37433));
                        sb.Append(string.Format(StringDecoder.ReadString(37262), info.LevelId));
                        sb.Append(StringDecoder.ReadString(37472));
                        sb.Append(string.Format(StringDecoder.ReadString(37378), info.LevelId));
                    }
                    sb.Append(string.Format(StringDecoder.ReadString(37519), info.LevelId));
                }
            }

            /// <summary>
            /// Mirrors the non-mailbox branch of AppendAnchorFieldsABSQL after a different opening
            /// fragment. The recursive step never takes the mailbox form, whatever IsMailbox is.
            /// </summary>
            public void AppendRecursiveFieldsABSQL(StringBuilder sb)
            {
                sb.Append(StringDecoder.ReadString(35846));
                if (this.cteType == Searcher.FolderTreeQuery.CTEType.Folder)
                {
                    SQLFieldInfo info = this.RecursiveFields.First<SQLFieldInfo>();
                    sb.Append(StringDecoder.ReadString(37433));
                    sb.Append(string.Format(StringDecoder.ReadString(37262), info.LevelId));
                    sb.Append(StringDecoder.ReadString(37472));
                    sb.Append(string.Format(StringDecoder.ReadString(37378), info.LevelId));
                    sb.Append(string.Format(StringDecoder.ReadString(37519), info.LevelId));
                }
            }

            /// <summary>
            /// Writes the anchor source for an upward walk that starts at the item in ItemURI. Its
            /// key value is bound on cmdGetItemsRec, and the returned text is appended to the SQL.
            /// </summary>
            public void AppendAnchorFolderFromUpClause(NorneniaDBCommand cmdGetItemsRec, StringBuilder sb)
            {
                sb.Append(this.RecursiveLevel.FullTableName);
                sb.Append(StringDecoder.ReadString(8818) + this.RecursiveLevel.LevelName);
                // The conversion runs before the database check, so it happens on every database.
                // Convert.ToInt32 gives 0 for a null string and throws FormatException for text
                // that is not an integer.
                int folderId = Convert.ToInt32(this.ItemURI.FirstPrimaryKeyAsString);
                // On databases other than SQL Server, only the table name and level name are
                // appended, and no parameter is bound.
                if (wpcommon.ConfigurationFileManager.IsMSSQL)
                {
                    if (this.IsMailbox)
                    {
                        sb.Append(Searcher.INNER_JOIN);
                        sb.Append(this.MailboxLevel.FullTableName);
                        sb.Append(StringDecoder.ReadString(8818) + this.MailboxLevel.LevelName);
                        // Joins the mailbox level on its first primary key column against a column
                        // of the recursive level. The starting folder is then filtered by the
                        // parameter named after the recursive level's key column.
                        sb.Append(StringDecoder.ReadString(13288) + this.MailboxLevel.LevelName + StringDecoder.ReadString(1052) + this.MailboxLevel.Repository.FirstPrimaryKey.ColumnName + StringDecoder.ReadString(8993) + this.RecursiveLevel.LevelName + StringDecoder.ReadString(36412));
                        sb.Append(StringDecoder.ReadString(8803));
                        sb.Append(this.RecursiveLevel.LevelName + StringDecoder.ReadString(37552) + cmdGetItemsRec.AddParameterIn(this.RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, folderId));
                    }
                    else
                    {
                        sb.Append(StringDecoder.ReadString(8803));
                        sb.Append(string.Format(StringDecoder.ReadString(36600), this.RecursiveLevel.LevelName, this.RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, cmdGetItemsRec.AddParameterIn(this.RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, folderId)));
                    }
                }
            }

            /// <summary>
            /// Upward counterpart of AppendRecursiveFolderFromClause; only the join-condition
            /// format string differs.
            /// </summary>
            public void AppendRecursiveFolderFromUpClause(StringBuilder sb)
            {
                sb.Append(this.RecursiveLevel.FullTableName);
                sb.Append(StringDecoder.ReadString(8818) + this.RecursiveLevel.LevelName);
                sb.Append(Searcher.INNER_JOIN);
                sb.Append(string.Format(StringDecoder.ReadString(37565), this.RecursiveLevel.LevelName, this.RecursiveLevel.Repository.FirstPrimaryKey.ColumnName));
            }

            /// <summary>
            /// Binds a fixed value of 0 under a decoded name and places the returned text in the
            /// third slot, after the level name and key column.
            /// </summary>
            public void AppendRecursiveFolderWhereUpClause(NorneniaDBCommand cmdGetItemsRec, StringBuilder sb)
            {
                sb.Append(string.Format(StringDecoder.ReadString(37626), this.RecursiveLevel.LevelName, this.RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(37669), DbType.Int32, 0)));
            }

            /// <summary>
            /// Builds a complete command from the non-recursive level: a fragment naming the level,
            /// the fields from AppendNonRecFieldsSQL, the FROM source, then the filters. The text
            /// ends with the bounds 1 and PacketSize.
            /// </summary>
            public void PrepareMailboxesCmd(NorneniaDBCommand notIndexedMailboxesCmd, int mailboxId, bool allowNullNorneniaFulltext)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(StringDecoder.ReadString(37682) + this.NonRecursiveLevel.LevelName + StringDecoder.ReadString(37783));
                this.AppendNonRecFieldsSQL(builder);
                builder.Append(StringDecoder.ReadString(8790));
                builder.Append(this.NonRecursiveLevel.FullTableName);
                builder.Append(StringDecoder.ReadString(8818) + this.NonRecursiveLevel.LevelName);
                builder.Append(StringDecoder.ReadString(8803));
                // A key filter on mailboxId is added only when the value is positive. With 0 or a
                // negative id, only the remaining filters apply.
                if (mailboxId > 0)
                {
                    builder.Append(this.NonRecursiveLevel.LevelName + StringDecoder.ReadString(1052) + this.NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName + StringDecoder.ReadString(8993) + notIndexedMailboxesCmd.AddParameterIn(this.NonRecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, mailboxId));
                    builder.Append(StringDecoder.ReadString(8821));
                }
                if (allowNullNorneniaFulltext)
                {
                    // Two forms of the retry filter, chosen by allowNullNorneniaFulltext. Both bind the
                    // same two parameters, 0 and MaxRetries.
                    builder.AppendFormat(StringDecoder.ReadString(37828), this.NonRecursiveLevel.LevelName, notIndexedMailboxesCmd.AddParameterIn(StringDecoder.ReadString(37990), DbType.Int32, 0), notIndexedMailboxesCmd.AddParameterIn(StringDecoder.ReadString(38015), DbType.Int32, this.MaxRetries));
                }
                else
                {
                    builder.Append(this.NonRecursiveLevel.LevelName + StringDecoder.ReadString(38040) + notIndexedMailboxesCmd.AddParameterIn(StringDecoder.ReadString(37990), DbType.Int32, 0) + StringDecoder.ReadString(38073) + this.NonRecursiveLevel.LevelName + StringDecoder.ReadString(38126) + notIndexedMailboxesCmd.AddParameterIn(StringDecoder.ReadString(38015), DbType.Int32, this.MaxRetries) + StringDecoder.ReadString(11912));
                }
                builder.Append(StringDecoder.ReadString(38157));
                // Two more values are bound here, 1 and PacketSize, under the same parameter names
                // that PrepareCTEQuery uses for them on Oracle.
                builder.Append(StringDecoder.ReadString(38178) + notIndexedMailboxesCmd.AddParameterIn(StringDecoder.ReadString(38207), DbType.Int32, 1) + StringDecoder.ReadString(38228) + notIndexedMailboxesCmd.AddParameterIn(StringDecoder.ReadString(38299), DbType.Int32, this.PacketSize) + StringDecoder.ReadString(38320));
                notIndexedMailboxesCmd.CommandText = builder.ToString();
            }

            /// <summary>
            /// Builds the recursive query on cmdGetItemsRec. If the configuration is neither SQL
            /// Server nor Oracle, nothing is appended and CommandText becomes an empty string.
            /// </summary>
            public void PrepareCTEQuery(NorneniaDBCommand cmdGetItemsRec, bool allowNullNorneniaFulltext)
            {
                StringBuilder sb = new StringBuilder();
                if (wpcommon.ConfigurationFileManager.IsMSSQL)
                {
                    // A Document query on SQL Server starts with the temp-table SQL. That step
                    // receives the command, so it can bind values ahead of the clauses that
                    // follow.
                    if (this.cteType == Searcher.FolderTreeQuery.CTEType.Document)
                    {
                        this.AppendTempTableSQL(cmdGetItemsRec, sb);
                    }
                    sb.Append(StringDecoder.ReadString(38357));
                    this.AppendCTEFieldsSQL(sb);
                    sb.Append(StringDecoder.ReadString(38378));
                    // Section order: fields of the anchor member, its FROM source, then the
                    // recursive member's fields and FROM source. Any cteType other than Folder or
                    // Document still gets the fixed fragments but no FROM source.
                    this.AppendAnchorFieldsSQL(sb);
                    sb.Append(StringDecoder.ReadString(8790));
                    if (this.cteType == Searcher.FolderTreeQuery.CTEType.Folder)
                    {
                        this.AppendAnchorFolderFromClause(cmdGetItemsRec, sb);
                    }
                    else if (this.cteType == Searcher.FolderTreeQuery.CTEType.Document)
                    {
                        this.AppendAnchorDocFromClause(sb);
                    }
                    sb.Append(StringDecoder.ReadString(38405));
                    this.AppendRecursiveFieldsSQL(sb);
                    sb.Append(StringDecoder.ReadString(8790));
                    if (this.cteType == Searcher.FolderTreeQuery.CTEType.Folder)
                    {
                        this.AppendRecursiveFolderFromClause(sb);
                    }
                    else if (this.cteType == Searcher.FolderTreeQuery.CTEType.Document)
                    {
                        this.AppendRecursiveDocFromClause(sb);
                    }
                    if (this.cteType == Searcher.FolderTreeQuery.CTEType.Document)
                    {
                        sb.Append(string.Format(StringDecoder.ReadString(38442), this.RecursiveLevel.LevelName));
                    }
                    // On SQL Server the Folder query formats PacketSize into the text as a
                    // literal. On Oracle the same value is bound as a parameter instead.
                    sb.Append(StringDecoder.ReadString(13283));
                    if (this.cteType == Searcher.FolderTreeQuery.CTEType.Folder)
                    {
                        sb.Append(string.Format(StringDecoder.ReadString(38501), this.PacketSize));
                    }
                    sb.Append(StringDecoder.ReadString(38550));
                    sb.Append(StringDecoder.ReadString(38577));
                    if (this.cteType == Searcher.FolderTreeQuery.CTEType.Folder)
                    {
                        // With allowNullNorneniaFulltext the whole filter comes from one format string
                        // with three slots: level name, lower bound 0 and upper bound MaxRetries.
                        // Otherwise it is concatenated piece by piece with the same two bound
                        // values.
                        if (allowNullNorneniaFulltext)
                        {
                            sb.AppendFormat(StringDecoder.ReadString(38596), this.RecursiveLevel.LevelName, cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(37990), DbType.Int32, 0), cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(38015), DbType.Int32, this.MaxRetries));
                        }
                        else
                        {
                            sb.Append(StringDecoder.ReadString(38984) + this.RecursiveLevel.LevelName + StringDecoder.ReadString(39065) + this.RecursiveLevel.LevelName + StringDecoder.ReadString(39156) + cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(37990), DbType.Int32, 0) + StringDecoder.ReadString(39187) + this.RecursiveLevel.LevelName + StringDecoder.ReadString(39266) + cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(38015), DbType.Int32, this.MaxRetries) + StringDecoder.ReadString(39295));
                        }
                    }
                    else if (this.cteType == Searcher.FolderTreeQuery.CTEType.Document)
                    {
                        // Document queries add no retry filter and bind no MaxRetries parameter
                        // here; they end with two fixed fragments.
                        sb.Append(StringDecoder.ReadString(39374));
                        sb.Append(StringDecoder.ReadString(39393));
                    }
                }
                else if (wpcommon.ConfigurationFileManager.IsOracle)
                {
                    // On Oracle the Folder query is one select over the anchor source, with a
                    // clause built from the recursive level's name and key column. A second
                    // recursive member is never appended.
                    if (this.cteType == Searcher.FolderTreeQuery.CTEType.Folder)
                    {
                        sb.Append(StringDecoder.ReadString(12508));
                        sb.Append(StringDecoder.ReadString(8775));
                        this.AppendFieldsOra(sb);
                        sb.Append(StringDecoder.ReadString(8790));
                        this.AppendAnchorFolderFromClause(cmdGetItemsRec, sb);
                        sb.Append(StringDecoder.ReadString(39424) + this.RecursiveLevel.LevelName + StringDecoder.ReadString(1052) + this.RecursiveLevel.Repository.FirstPrimaryKey.ColumnName + StringDecoder.ReadString(36462) + this.RecursiveLevel.LevelName + StringDecoder.ReadString(39461));
                        sb.Append(StringDecoder.ReadString(39484));
                        if (allowNullNorneniaFulltext)
                        {
                            // Five slots: the level name, then parameters for 0, MaxRetries, 1 and
                            // PacketSize, bound in that order. The else branch binds the same four
                            // values in the same order.
                            sb.AppendFormat(StringDecoder.ReadString(39501), new object[] { this.RecursiveLevel.LevelName, cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(37990), DbType.Int32, 0), cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(38015), DbType.Int32, this.MaxRetries), cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(38207), DbType.Int32, 1), cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(38299), DbType.Int32, this.PacketSize) });
                        }
                        else
                        {
                            sb.Append(StringDecoder.ReadString(39945) + this.RecursiveLevel.LevelName + StringDecoder.ReadString(39065) + this.RecursiveLevel.LevelName + StringDecoder.ReadString(39156) + cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(37990), DbType.Int32, 0) + StringDecoder.ReadString(39187) + this.RecursiveLevel.LevelName + StringDecoder.ReadString(39266) + cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(38015), DbType.Int32, this.MaxRetries) + StringDecoder.ReadString(40014) + cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(38207), DbType.Int32, 1) + StringDecoder.ReadString(40182) + cmdGetItemsRec.AddParameterIn(StringDecoder.ReadString(38299), DbType.Int32, this.PacketSize));
                        }
                    }
                    else if (this.cteType == Searcher.FolderTreeQuery.CTEType.Document)
                    {
                        // An Oracle Document query reuses AppendAnchorDocFromClause and adds one
                        // format string filled with the recursive level name. No values are bound
                        // here.
                        sb.Append(StringDecoder.ReadString(8775));
                        this.AppendFieldsOra(sb);
                        sb.Append(StringDecoder.ReadString(8790));
                        this.AppendAnchorDocFromClause(sb);
                        sb.Append(string.Format(StringDecoder.ReadString(40281), this.RecursiveLevel.LevelName));
                        sb.Append(StringDecoder.ReadString(40370));
                    }
                }
                cmdGetItemsRec.CommandText = sb.ToString();
            }
        }
    }
}
