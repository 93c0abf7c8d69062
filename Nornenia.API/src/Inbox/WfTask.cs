/*
 * Carries one workflow task for task-list display and data contract serialization. SetTaskValues
 * reads the current row of an IDataReader for each requested visible field, stores a formatted
 * ValueCaption in Values, and passes the raw value to SetGroupSortItemProperty. That method puts
 * the value into GroupItemN or SortItemN by the field's position in the group or sort column list.
 * SetCustomStyle turns a semicolon-separated style string into a CustomStyle, and ImageName is
 * recomputed on every read from lock, deputy, status and batch state through GetTaskImageName. The
 * constructor leaves Values, AssignedUsers and TaskButtons empty rather than null, and
 * SetTaskValues relies on that.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using System.ServiceModel.Activation;
using System.ServiceModel;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Linq;
using inPoint.Common;

namespace Nornenia.API.Inbox
{
    /// <summary>
    /// The class is at once a data contract and a service contract; only GetTaskImageName is marked
    /// as an operation.
    /// </summary>
    [Serializable]
    [ServiceContract]
    [DataContract]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class WfTask
    {
        public enum TaskSource
        {
            UserHome = 0,
            TaskPane = 1,
            UserTaskList = 2,
            Mobile = 3,
            Other = 4
        }

        /// <summary>
        /// Identifies a user in one of the task's roles (task, lock, start or assigned); id, name
        /// and full name are all serialized.
        /// </summary>
        [DataContract]
        public class User
        {
            public User() { }
            public User(int id)
            {
                Id = id;
            }
            public User(int id, string fullName)
            {
                Id = id;
                FullName = fullName;
            }
            /// <summary>
            /// Copies id, name and full name from the given user; the id goes through an explicit
            /// int cast.
            /// </summary>
            public User(INornenia4User user)
            {
                Id = (int)user.Id;
                Name = user.Name;
                FullName = user.FullName;
            }

            [DataMember] public int Id { get; set; }
            [DataMember] public string Name { get; set; }
            [DataMember] public string FullName { get; set; }
        }

        /// <summary>
        /// One entry of Values: Value is what SetTaskValues stored (a formatted string, the raw
        /// reader value, or null), and Caption is the field's caption from the visible-field
        /// dictionary.
        /// </summary>
        [DataContract]
        public class ValueCaption
        {
            public ValueCaption()
            {
            }

            [DataMember]
            public object Value { get; set; }
            [DataMember]
            public string Caption { get; set; }
        }

        /// <summary>
        /// Status -1 keeps GetTaskImageName off its closed branch (Status == 1) until a real status
        /// is assigned.
        /// </summary>
        public WfTask()
        {
            Status = -1;
            Values = new Dictionary<string, ValueCaption>();
            AssignedUsers = new List<User>();
            TaskButtons = new Dictionary<string, string>();
        }

        [DataMember]
        public int ProcessId { get; set; }

        [DataMember]
        public int TaskId { get; set; }

        // futas statusza
        [DataMember]
        public int Status { get; set; }

        // munkautasitas kikerulesenek datuma
        [DataMember]
        public DateTime ReceiveDate { get; set; }

        // munkautasitas fogadasanak/olvasasanak datuma
        [DataMember]
        public DateTime StartDate { get; set; }

        // munkautasitas vegrehajtasanak datuma
        [DataMember]
        public DateTime DoneDate { get; set; }

        // aktualis idoszaki CommonDate (aktualis ido, ha kesz status)
        [DataMember]
        public DateTime CommonDate { get; set; }

        // hataridő; ha nem volt meghatározva hataridő, akkor null
        [DataMember]
        public DateTime? TimeLimit { get; set; }

        [DataMember]
        public Dictionary<string, string> TaskButtons { get; set; }

        [DataMember]
        public string TaskName { get; set; }

        [DataMember]
        public string WorkflowName { get; set; }

        [DataMember]
        public string WfInternalId { get; set; }

        [DataMember]
        public int WorkflowId { get; set; }

        [DataMember]
        public int NodeId { get; set; }

        [DataMember]
        public Dictionary<string, ValueCaption> Values { get; set; }

        [DataMember]
        public User TaskUser { get; set; }

        /// <summary>
        /// Any non-null LockUser makes ImageName task-lock.png, ahead of every other state.
        /// </summary>
        [DataMember]
        public User LockUser { get; set; }

        [DataMember]
        public User StartUser { get; set; }

        [DataMember]
        public bool ManualLock { get; set; }

        [DataMember]
        public List<User> AssignedUsers { get; set; }

        /// <summary>
        /// Never stored: each read calls GetTaskImageName on the current state, and the empty
        /// setter only lets the serializer write the member back without effect.
        /// </summary>
        [DataMember]
        public string ImageName
        {
            get
            {
                return GetTaskImageName(this);
            }
            set
            {
            }
        }

        /// <summary>
        /// Checked second by GetTaskImageName, right after LockUser.
        /// </summary>
        [DataMember]
        public bool IsDeputy { get; set; }

        [DataMember]
        public bool Done { get; set; }


        /// <summary>
        /// Style parsed by SetCustomStyle; FontWeight starts as Normal and Foreground as Black, the
        /// rest empty, and a field keeps its default unless the style string names it.
        /// </summary>
        [DataContract]
        public class CustomStyle
        {
            [DataMember]
            public string FontFamily = "";
            [DataMember]
            public string FontSize = "";
            [DataMember]
            public string FontStyle = "";
            [DataMember]
            public string FontWeight = "Normal";
            [DataMember]
            public string Foreground = "Black";
            [DataMember]
            public string TextDecoration = "";
            [DataMember]
            public string CustomImageURL = "";
        }
        /// <summary>
        /// Null until SetCustomStyle gets a non-empty style or image URL; each such call replaces
        /// it with a fresh instance.
        /// </summary>
        [DataMember]
        public CustomStyle CustomStyleSL { get; set; }

        // Kivalasztott vagy sem (Silverlight-hoz)
        [DataMember]
        public int Selected { get; set; }

        [DataMember]
        public DateTime Opened { get; set; }

        [DataMember]
        public int PageNumber { get; set; }

        [DataMember]
        public int RecordCount { get; set; }

        /// <summary>
        /// GetTaskImageName maps 1 to task-in-work.png and 99 to task-error.png, but only when the
        /// task is not locked, not a deputy task, and Status is not 1.
        /// </summary>
        [DataMember]
        public short BatchState { get; set; }

        [DataMember]
        public DateTime BatchStartDate { get; set; }

        [DataMember]
        public int BatchParamsId { get; set; }

        [DataMember]
        public string BatchErrorMessage { get; set; }

        /// <summary>
        /// GroupItem1 to GroupItem10 are written by SetGroupSortItemProperty through reflection on
        /// the name GroupItem plus position, so renaming or removing one makes that lookup throw
        /// from First().
        /// </summary>
        [DataMember]
        public object GroupItem1 { get; set; }

        [DataMember]
        public object GroupItem2 { get; set; }

         [DataMember]
        public object GroupItem3 { get; set; }

        [DataMember]
        public object GroupItem4 { get; set; }

        [DataMember]
        public object GroupItem5 { get; set; }

        [DataMember]
        public object GroupItem6 { get; set; }

        [DataMember]
        public object GroupItem7 { get; set; }

        [DataMember]
        public object GroupItem8 { get; set; }

        [DataMember]
        public object GroupItem9 { get; set; }

        [DataMember]
        public object GroupItem10 { get; set; }

        /// <summary>
        /// SortItem1 to SortItem10 follow the same naming rule as the group items and are filled
        /// from the sort column list.
        /// </summary>
        [DataMember]
        public object SortItem1 { get; set; }

        [DataMember]
        public object SortItem2 { get; set; }

        [DataMember]
        public object SortItem3 { get; set; }

        [DataMember]
        public object SortItem4 { get; set; }

        [DataMember]
        public object SortItem5 { get; set; }

        [DataMember]
        public object SortItem6 { get; set; }

        [DataMember]
        public object SortItem7 { get; set; }

        [DataMember]
        public object SortItem8 { get; set; }

        [DataMember]
        public object SortItem9 { get; set; }

        [DataMember]
        public object SortItem10 { get; set; }

        /// <summary>
        /// Stores propertyValue into the group or sort slot matching customfield's position in
        /// groupSortColumns. Matching ignores case, and the index is that of the first entry equal
        /// to the matched one. With columns {"DUEDATE", "TASKNAME"} and customfield "taskname", the
        /// match is "TASKNAME" at index 1, so GroupItem2 (or SortItem2) is set. A null or empty
        /// list does nothing; otherwise customfield and every entry checked before a match must not
        /// be null, since each is upper-cased for the comparison.
        /// </summary>
        public void SetGroupSortItemProperty(object propertyValue, string[] groupSortColumns, string customfield, bool isGroupDefinition)
        {
            // megnezzuk, hogy az aktualis mezo megtalalhato-e a group definicioban    
            if (groupSortColumns != null && groupSortColumns.Length > 0)
            {
                var searchColumn = groupSortColumns.FirstOrDefault(x => x.ToUpper() == customfield.ToUpper());
                // An empty matched entry counts as no match, so a blank column name never fills a
                // slot.
                if (!string.IsNullOrEmpty(searchColumn))
                {
                    string propertyName = isGroupDefinition ? "GroupItem" : "SortItem";

                    // megallapitjuk a group definiciobeli sorrendjet
                    int index = groupSortColumns.ToList().IndexOf(searchColumn);
                    // Only the first ten positions have slots; a field at position eleven or later
                    // is not stored.
                    if (index >= 0 && index < 10)
                    {
                        // beallitjuk az encapsulalt property-t
                        var property = GetType().GetProperties().Where(x => String.Compare(x.Name, propertyName + (index + 1).ToString()) == 0).First();
                        // The slots are typed object, so any value, including null, is accepted
                        // without conversion.
                        property.SetValue(this, propertyValue, null);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the icon by the first condition that holds, in this order: locked, deputy, Status
        /// 1, BatchState 1, BatchState 99, otherwise task-open.png. A locked task with Status 1
        /// therefore shows task-lock.png, not task-closed.png. A null task throws a
        /// NullReferenceException on the first check.
        /// </summary>
        [OperationContract]
        public static string GetTaskImageName(WfTask task)
        {
            if (task.LockUser != null)
            {
                return "task-lock.png";
            }
            else if (task.IsDeputy)
            {
                return "task-surrogate.png";
            }
            else if (task.Status == 1)
            {
                return "task-closed.png";
            }
            else if (task.BatchState == 1)
            {
                return "task-in-work.png";
            }
            else if (task.BatchState == 99)
            {
                return "task-error.png";
            }

            return "task-open.png";
        }


        /// <summary>
        /// Does nothing when both arguments are null or empty, leaving any earlier CustomStyleSL in
        /// place; otherwise it starts from a fresh CustomStyle, so keys from an earlier call are
        /// lost. For "font-size: 14px; foreground: Red" the string is split at semicolons and each
        /// entry at its colon, with the key trimmed and lower-cased and the value trimmed. The
        /// result is FontSize "14" and Foreground "Red"; unknown keys are ignored.
        /// </summary>
        public void SetCustomStyle(string textStyle,string imageUrl)
        {
            if (!string.IsNullOrEmpty(textStyle) || !string.IsNullOrEmpty(imageUrl))
            {
                CustomStyleSL = new CustomStyle();
                if (!string.IsNullOrEmpty(textStyle))
                {
                    var sStyles = textStyle.Trim().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    foreach (var style in sStyles)
                    {
                        // Splitting at every colon keeps only the text before a second colon, so
                        // "font-family: a:b" yields "a"; an entry with no colon gives a single
                        // element and is skipped.
                        string[] sValue = style.Split(":".ToCharArray());
                        if (sValue != null && sValue.Length > 1)
                        {
                            if (sValue[0] != null)
                                sValue[0] = sValue[0].Trim().ToLower();
                            else
                                sValue[0] = string.Empty;

                            if (sValue[1] != null)
                                sValue[1] = sValue[1].Trim();
                            else
                                sValue[1] = string.Empty;

                            // The keys were lower-cased above, so these case-sensitive comparisons
                            // match FONT-SIZE as well as font-size.
                            if (String.Compare(sValue[0], "font-family", false) == 0)
                            {
                                CustomStyleSL.FontFamily = sValue[1];
                            }
                            else if (String.Compare(sValue[0], "font-size", false) == 0)
                            {
                                // A trailing px in any case is removed, so 14PX becomes 14; other
                                // units such as pt are kept as given.
                                if (sValue[1].ToLower().EndsWith("px"))
                                {
                                    CustomStyleSL.FontSize = sValue[1].Substring(0, sValue[1].Length - 2);
                                }
                                else
                                {
                                    CustomStyleSL.FontSize = sValue[1];
                                }

                            }
                            else if (String.Compare(sValue[0], "font-style", false) == 0)
                            {
                                CustomStyleSL.FontStyle = sValue[1];
                            }
                            else if (String.Compare(sValue[0], "font-weight", false) == 0)
                            {
                                CustomStyleSL.FontWeight = sValue[1];
                            }
                            else if (String.Compare(sValue[0], "foreground", false) == 0)
                            {
                                CustomStyleSL.Foreground = sValue[1];
                            }
                            else if (String.Compare(sValue[0], "text-decoration", false) == 0)
                            {
                                CustomStyleSL.TextDecoration = sValue[1];
                            }
                        }
                    }
                }
                // The image URL is applied even when the style string was empty.
                if (!string.IsNullOrEmpty(imageUrl))
                    CustomStyleSL.CustomImageURL = imageUrl;
            }
        }

        /// <summary>
        /// Fills Values and the group and sort slots from the reader's current row, so the reader
        /// must already be positioned on a row. Each key of visibleFieldsDict is a column name and
        /// its value the caption. Values entries are written by key, so a second call with the same
        /// fields replaces them.
        /// </summary>
        public void SetTaskValues(Dictionary<string, string> visibleFieldsDict, IDataReader reader, string[] groupColumns, string[] sortColumns, Dictionary<string, string> fieldFormats)
        {
            // egyenkenti feldolgozas
            foreach (var allVisibleFieldName in visibleFieldsDict.Keys)
            {
                string allVisibleFieldCaption = visibleFieldsDict[allVisibleFieldName];

                object value = null;
                try
                {
                    // Any exception from the lookup, such as an absent column, leaves value null,
                    // so the field still gets a Values entry with a null Value and its group or
                    // sort slot is set to null.
                    value = reader[allVisibleFieldName];
                }
                catch (Exception)
                {
                    // a kert oszlop nem letezik
                }
                // DBNull becomes null so the formatting checks below and the group and sort slots
                // see a plain null.
                if (value == DBNull.Value)
                {
                    value = null;
                }

                // csak azokat adjuk hozza, amelyek nem TASKID, NODEID
                if (allVisibleFieldName != "TASKID")
                {
                    switch (allVisibleFieldName)
                    {
                        case "NODEID":
                            break;
                        default:
                            // kiveve a NODEID (NODENAME helyett)
                            {
                                var valueCaption = new ValueCaption();
                                object formattedValue = value;

                                if (value != null)
                                {
                                    // A DateTime becomes a string through ToString() in the
                                    // current culture; the later format checks cover numeric types
                                    // only, so a field format never applies to dates.
                                    if (value.GetType() == typeof(DateTime))
                                    {
                                        formattedValue = ((DateTime)value).ToString();
                                    }
                                }

                                // A format applies only to Int16, Int32, Int64, Decimal, double
                                // and float, matched by exact type, so at most one branch fires
                                // and other types keep the raw value. With format N2 and the
                                // decimal 1234.5, the stored value is "1,234.50" under an en-US
                                // culture.
                                if (fieldFormats != null)
                                {
                                    if (fieldFormats.ContainsKey(allVisibleFieldName))
                                    {
                                        if (value != null)
                                        {
                                            if (value.GetType() == typeof(Int16))
                                            {
                                                formattedValue = ((Int16)value).ToString(fieldFormats[allVisibleFieldName]);
                                            }
                                        }

                                        if (value != null)
                                        {
                                            if (value.GetType() == typeof(Int32))
                                            {
                                                Int32 int32Value = (Int32)value;
                                                formattedValue = int32Value.ToString(fieldFormats[allVisibleFieldName]);
                                            }
                                        }

                                        if (value != null)
                                        {
                                            if (value.GetType() == typeof(Int64))
                                            {
                                                Int64 int64Value = (Int64)value;
                                                formattedValue = int64Value.ToString(fieldFormats[allVisibleFieldName]);
                                            }
                                        }

                                        if (value != null)
                                        {
                                            if (value.GetType() == typeof(Decimal))
                                            {
                                                Decimal decimalValue = (Decimal)value;
                                                formattedValue = decimalValue.ToString(fieldFormats[allVisibleFieldName]);
                                            }
                                        }

                                        if (value != null)
                                        {
                                            if (value.GetType() == typeof(double))
                                            {
                                                double dblValue = (double)value;
                                                formattedValue = dblValue.ToString(fieldFormats[allVisibleFieldName]);
                                            }
                                        }

                                        if (value != null)
                                        {
                                            if (value.GetType() == typeof(float))
                                            {
                                                float floatValue = (float)value;
                                                formattedValue = floatValue.ToString(fieldFormats[allVisibleFieldName]);
                                            }
                                        }
                                    }
                                }

                                valueCaption.Value = formattedValue;
                                valueCaption.Caption = allVisibleFieldCaption;
                                Values[allVisibleFieldName] = valueCaption;
                            }
                            break;
                    }
                }

                // fentebb meg kell nezni, hogy ez a group definicioban talalhato-e
                SetGroupSortItemProperty(value, groupColumns, allVisibleFieldName, true);
                // The group and sort slots receive the unformatted value, so a DateTime or number
                // stays typed for ordering while Values holds its string form.
                SetGroupSortItemProperty(value, sortColumns, allVisibleFieldName, false);
            }
        }
    }
}
