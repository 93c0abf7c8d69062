/*
 * Small private nested classes each hold a few public fields and turn them into text: they look up
 * format strings and fixed fragments in StringResources by numeric id, then fill them with the
 * field values. A few of the classes do other work. They test or update reminders and element ids,
 * either matching them against stored keys or setting a reminder's active flag. Each method reads
 * only its own instance's fields and its arguments, so callers must assign the fields before
 * calling. Many classes reuse the same resource ids and differ only in the prefix fragment they
 * pass in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Messages;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        private sealed partial class GetSettingsContext
        {
            internal string DescribeUser()
            {
                // Resource 86042 fills slot {0} of format 90063 and User fills slot {1}. A null
                // User renders as empty text, as string.Format does for any null argument.
                return string.Format(StringResources.GetString(90063), StringResources.GetString(86042), User);
            }
        }

        private sealed class ReportBuilder
        {
            public string Label;
            public StringBuilder Output;

            /// <summary>
            /// Gets its text from format 30377, with fragment 34000 in slot {0} and the label in
            /// slot {1}.
            /// </summary>
            internal string BuildLine()
            {
                string format = StringResources.GetString(30377);
                string prefix = StringResources.GetString(34000);
                string label = Label;
                // A null Label is replaced by resource 30443, so slot {1} never receives null. A
                // label of "x" is passed through unchanged.
                if (label == null)
                {
                    label = StringResources.GetString(30443);
                }
                return string.Format(format, prefix, label);
            }

            internal string BuildSummary()
            {
                // Output goes in as an object, so string.Format calls its ToString. The summary
                // therefore shows whatever has been appended up to the moment of the call.
                return string.Format(StringResources.GetString(90102), StringResources.GetString(34000), Output);
            }
        }

        /// <summary>
        /// Uses the same formats 30377 and 90102 as ReportBuilder, but with fragment 34035 in slot
        /// {0} instead of 34000.
        /// </summary>
        private sealed class ReportLineWriter
        {
            public string Label;
            public StringBuilder Output;

            internal string FormatLabelLine()
            {
                // The ?? operator gives the same null fallback to resource 30443 that BuildLine
                // spells out with an if block.
                return string.Format(StringResources.GetString(30377), StringResources.GetString(34035), Label ?? StringResources.GetString(30443));
            }

            internal string FormatOutputLine()
            {
                return string.Format(StringResources.GetString(90102), StringResources.GetString(34035), Output);
            }
        }

        private sealed class ReminderQuery
        {
            public int? TypeId;
            public int? GroupId;
            public int? StatusId;
            public DateTime? DueDate;
            public string Keyword;
            public bool IncludeCompleted;
            public Reminder.FillOptions Options;
            public Reminder.CustomFilter Filter;
            public List<Reminder> Reminders;

            /// <summary>
            /// The array order fixes the placeholder numbers: TypeId is {0}, GroupId {1}, StatusId
            /// {2}, DueDate {3}, Keyword {4}, IncludeCompleted {5}, Options {6} and Filter {7}.
            /// Reordering the array shifts every value in format 90129. Each value except the bool
            /// goes through Extensions.ToStringEx; the bool is boxed and prints as True or False.
            /// </summary>
            internal string DescribeFilters()
            {
                return string.Format(StringResources.GetString(90129), new object[]
                {
                    Extensions.ToStringEx(TypeId),
                    Extensions.ToStringEx(GroupId),
                    Extensions.ToStringEx(StatusId),
                    Extensions.ToStringEx(DueDate),
                    Extensions.ToStringEx(Keyword),
                    IncludeCompleted,
                    Extensions.ToStringEx(Options),
                    Extensions.ToStringEx(Filter)
                });
            }

            /// <summary>
            /// Reminders must be assigned before this runs, because reading Count on a null list
            /// throws NullReferenceException. With 12 reminders, slot {0} of format 90451 receives
            /// 12.
            /// </summary>
            internal string DescribeReminderCount()
            {
                return string.Format(StringResources.GetString(90451), Reminders.Count);
            }
        }

        /// <summary>
        /// Same layout as ReminderQuery, except that ItemUris takes slot {0} and there is no
        /// Keyword. As a result the bool moves up to slot {5} and Options and Filter land at {6}
        /// and {7} in format 34259.
        /// </summary>
        private sealed class ReminderBatchQuery
        {
            public IEnumerable<string> ItemUris;
            public int? TypeId;
            public int? GroupId;
            public int? StatusId;
            public DateTime? DueDate;
            public bool IncludeCompleted;
            public Reminder.FillOptions Options;
            public Reminder.CustomFilter Filter;
            public List<Reminder> Reminders;

            internal string DescribeItemQuery()
            {
                return string.Format(StringResources.GetString(34259), new object[]
                {
                    Extensions.ToStringEx(ItemUris),
                    Extensions.ToStringEx(TypeId),
                    Extensions.ToStringEx(GroupId),
                    Extensions.ToStringEx(StatusId),
                    Extensions.ToStringEx(DueDate),
                    IncludeCompleted,
                    Extensions.ToStringEx(Options),
                    Extensions.ToStringEx(Filter)
                });
            }

            /// <summary>
            /// Uses the same format 90451 as ReminderQuery. The same rule applies: a null Reminders
            /// list throws NullReferenceException instead of formatting.
            /// </summary>
            internal string DescribeReminderCount()
            {
                return string.Format(StringResources.GetString(90451), Reminders.Count);
            }
        }

        private sealed class GetRemindersContext
        {
            public string Label;
            public Reminder.FillOptions Options;
            public Reminder.CustomFilter Filter;
            public List<Reminder> Reminders;

            /// <summary>
            /// Builds the text by concatenation rather than placeholders. Fragments 34640, 34659
            /// and 34692 each precede one of Label, Options and Filter, and fragment 31693 closes
            /// the text. Changing any fragment changes only its own position.
            /// </summary>
            internal string DescribeFilterSet()
            {
                return StringResources.GetString(34640) + Extensions.ToStringEx(Label) + StringResources.GetString(34659) + Extensions.ToStringEx(Options) + StringResources.GetString(34692) + Extensions.ToStringEx(Filter) + StringResources.GetString(31693);
            }

            internal string DescribeReminderCount()
            {
                return string.Format(StringResources.GetString(90451), Reminders.Count);
            }
        }

        private sealed class AuthorizationContext
        {
            public List<string> ExcludedUris;

            /// <summary>
            /// List&lt;string&gt;.Contains uses default string equality, which is ordinal and
            /// case-sensitive. An excluded "a/B" therefore does not match an ItemUri of "a/b".
            /// ExcludedUris and reminder must both be non-null.
            /// </summary>
            internal bool IsExcluded(Reminder reminder)
            {
                return ExcludedUris.Contains(reminder.ItemUri);
            }
        }

        private sealed class ElementMatcher
        {
            public Tuple<int, int> ElementKey;

            /// <summary>
            /// Both parts of the key must agree. With ElementKey (3, 7), an element with
            /// HierarchyId 3 and Id 7 matches. HierarchyId 3 with Id 8 fails, and HierarchyId 4
            /// fails without Id being compared.
            /// </summary>
            internal bool MatchesElement(ElementManager.ElementIdWithType element)
            {
                if (element.HierarchyId == ElementKey.Item1)
                {
                    return element.Id == ElementKey.Item2;
                }
                return false;
            }
        }

        private sealed class RecipientScope
        {
            public int CurrentUserId;
            public List<int> GroupIds;

            /// <summary>
            /// Both branches write the flag, so a reminder previously marked active is reset to
            /// false when the ids differ. Reading RecipientUserId.Value requires that id to be
            /// present on the reminder.
            /// </summary>
            internal void ApplyUserActiveState(Reminder reminder)
            {
                if (reminder.RecipientUserId.Value == CurrentUserId)
                {
                    reminder.ActiveForCurrentUser = true;
                    return;
                }
                reminder.ActiveForCurrentUser = false;
            }

            /// <summary>
            /// Scans GroupIds in order. With GroupIds [4, 9], a reminder whose RecipientGroupId is
            /// 9 becomes active, and one with 5 is set to false. As in ApplyUserActiveState,
            /// RecipientGroupId.Value must be present.
            /// </summary>
            internal void ApplyGroupActiveState(Reminder reminder)
            {
                if (GroupIds.Contains(reminder.RecipientGroupId.Value))
                {
                    reminder.ActiveForCurrentUser = true;
                    return;
                }
                reminder.ActiveForCurrentUser = false;
            }
        }

        private sealed class ReminderCountQuery
        {
            public int? TypeId;
            public int? GroupId;
            public int? StatusId;
            public DateTime? DueDate;
            public string Keyword;
            public bool IncludeCompleted;
            public int TotalCount;

            /// <summary>
            /// Six values fill slots {0} through {5} of format 34865 in array order.
            /// IncludeCompleted is passed as a raw bool, while the others go through
            /// Extensions.ToStringEx.
            /// </summary>
            internal string DescribeSearchCriteria()
            {
                return string.Format(StringResources.GetString(34865), new object[]
                {
                    Extensions.ToStringEx(TypeId),
                    Extensions.ToStringEx(GroupId),
                    Extensions.ToStringEx(StatusId),
                    Extensions.ToStringEx(DueDate),
                    Extensions.ToStringEx(Keyword),
                    IncludeCompleted
                });
            }

            internal string DescribeTotalCount()
            {
                // TotalCount is a plain int, so if it was never assigned this reports 0 rather
                // than failing.
                return string.Format(StringResources.GetString(88955), TotalCount);
            }
        }

        private sealed class CreateUpdateContext
        {
            public Reminder Reminder;
            public int Index;

            internal string DescribeReminder()
            {
                // Resource 35164 comes before the reminder text and 31693 after it. This is the
                // same closing fragment used by GetRemindersContext and ValueDescriptor.
                return StringResources.GetString(35164) + Extensions.ToStringEx(Reminder) + StringResources.GetString(31693);
            }

            internal string DescribeIndex()
            {
                // Format 90488 takes Index alone in slot {0}. ReminderIndexDescriptor uses a
                // different format that also takes a prefix.
                return string.Format(StringResources.GetString(90488), Index);
            }
        }

        private sealed class ReminderIndexDescriptor
        {
            public int Index;
            public Reminder Reminder;

            internal string DescribeIndex()
            {
                // Slot {0} of format 90507 gets fragment 35353 and slot {1} gets Index.
                return string.Format(StringResources.GetString(90507), StringResources.GetString(35353), Index);
            }

            internal string DescribeReminder()
            {
                return StringResources.GetString(90528) + Extensions.ToStringEx(Reminder) + StringResources.GetString(31693);
            }
        }

        private sealed class IndexState
        {
            public int Index;
            public bool IsActive;

            internal string DescribeIndexState()
            {
                // IndexState and IndexStateDescriptor both fill format 90559 with Index as {0} and
                // IsActive as {1}. A change to that resource affects both.
                return string.Format(StringResources.GetString(90559), Index, IsActive);
            }
        }

        private sealed class IndexStateDescriptor
        {
            public int Index;
            public bool IsActive;

            internal string DescribeIndexState()
            {
                return string.Format(StringResources.GetString(90559), Index, IsActive);
            }
        }

        private sealed class ValueDescriptor
        {
            public string Text;

            internal string DescribeValue()
            {
                // Shares its opening fragment 34640 with GetRemindersContext.DescribeFilterSet and
                // closes with 31693.
                return StringResources.GetString(34640) + Extensions.ToStringEx(Text) + StringResources.GetString(31693);
            }
        }

        private sealed class NotificationDescriptor
        {
            public NotificationMessage Message;
            public Guid MessageId;

            internal string DescribeMessage()
            {
                // The message object is formatted through its own ToString, and a null Message
                // renders as empty text.
                return string.Format(StringResources.GetString(90644), StringResources.GetString(90681), Message);
            }

            internal string DescribeMessageId()
            {
                // Format 90760 is also used by the reminder and message record descriptors, each
                // with its own prefix in slot {0}. The Guid in slot {1} prints in its default
                // hyphenated 32-digit form.
                return string.Format(StringResources.GetString(90760), StringResources.GetString(90681), MessageId);
            }
        }

        private sealed class MessageIdDescriptor
        {
            public Guid MessageId;

            internal string DescribeMessageId()
            {
                // Uses format 90791 with prefix 86088 rather than the shared 90760.
                return string.Format(StringResources.GetString(90791), StringResources.GetString(86088), MessageId);
            }
        }

        private sealed class ReminderIdentityDescriptor
        {
            public Reminder Reminder;
            public Guid ReminderId;

            internal string DescribeReminder()
            {
                // Prefix 90909 is shared between this method and DescribeReminderId, so both lines
                // of this class carry the same leading fragment.
                return string.Format(StringResources.GetString(90860), StringResources.GetString(90909), Reminder);
            }

            internal string DescribeReminderId()
            {
                return string.Format(StringResources.GetString(90760), StringResources.GetString(90909), ReminderId);
            }
        }

        private sealed class ReminderRecordDescriptor
        {
            public Reminder Reminder;
            public Guid ReminderId;

            internal string DescribeReminder()
            {
                // Mirrors ReminderIdentityDescriptor but uses format 90976 and prefix 91015.
                return string.Format(StringResources.GetString(90976), StringResources.GetString(91015), Reminder);
            }

            internal string DescribeReminderId()
            {
                return string.Format(StringResources.GetString(90760), StringResources.GetString(91015), ReminderId);
            }
        }

        private sealed class MessageRecordDescriptor
        {
            public NotificationMessage Message;
            public Guid MessageId;

            internal string DescribeMessage()
            {
                // Mirrors NotificationDescriptor with prefix 91068 in place of 90681.
                return string.Format(StringResources.GetString(90644), StringResources.GetString(91068), Message);
            }

            internal string DescribeMessageId()
            {
                return string.Format(StringResources.GetString(90760), StringResources.GetString(91068), MessageId);
            }
        }

        private sealed class SearchPageDescriptor
        {
            public int PageIndex;
            public int PageSize;
            public SearchURI SearchUri;
            public List<SearchParameter> SearchParameters;

            internal string DescribeSearch()
            {
                // PageIndex and PageSize are passed as raw ints into {0} and {1}. SearchUri and
                // SearchParameters go through Extensions.ToStringEx into {2} and {3}.
                return string.Format(StringResources.GetString(35765), new object[]
                {
                    PageIndex,
                    PageSize,
                    Extensions.ToStringEx(SearchUri),
                    Extensions.ToStringEx(SearchParameters)
                });
            }
        }

        private sealed class SearchUriDescriptor
        {
            public SearchURI SearchUri;

            internal string DescribeSearchUri()
            {
                string format = StringResources.GetString(91115);
                string prefix = StringResources.GetString(91156);
                string value;
                // This check goes through the == operator, which SearchURI may overload. A
                // non-null value is then printed with its own ToString rather than
                // Extensions.ToStringEx.
                if (!(SearchUri == null))
                {
                    value = SearchUri.ToString();
                }
                else
                {
                    value = StringResources.GetString(30443);
                }
                return string.Format(format, prefix, value);
            }
        }

        private sealed class ContextorResultsDescriptor
        {
            public List<ContextorResult> Results;

            internal string DescribeResults()
            {
                string format = StringResources.GetString(91199);
                string prefix = StringResources.GetString(91156);
                string value;
                // A null list gets the same fallback resource 30443 used elsewhere. A non-null
                // list is joined using resource 15238 as the separator.
                if (Results != null)
                {
                    value = Extensions.ToStringJoin(Results, StringResources.GetString(15238));
                }
                else
                {
                    value = StringResources.GetString(30443);
                }
                return string.Format(format, prefix, value);
            }
        }

        private sealed class SearchLocationDescriptor
        {
            public SearchURI SearchUri;
            public string Title;

            internal string DescribeSearchLocation()
            {
                // Title is passed raw, so a null Title renders as empty text while a null
                // SearchUri renders as resource 30443.
                return string.Format(StringResources.GetString(91252), StringResources.GetString(91327), SearchUri == null ? StringResources.GetString(30443) : SearchUri.ToString(), Title);
            }
        }

        private sealed class ContextorResultDescriptor
        {
            public ContextorResult Result;

            internal string DescribeResult()
            {
                // ReferenceEquals tests only the reference, bypassing any == overload on
                // ContextorResult, unlike the SearchURI checks above.
                return string.Format(StringResources.GetString(91368), StringResources.GetString(91327), ReferenceEquals(Result, null) ? StringResources.GetString(30443) : Result.ToString());
            }
        }

        private sealed class SearchFormDescriptor
        {
            public int FormId;
            public SearchForm SearchForm;

            internal string DescribeFormId()
            {
                // FormId fills slot {0} of format 91443.
                return string.Format(StringResources.GetString(91443), FormId);
            }

            internal string DescribeSearchForm()
            {
                // Wraps the form's text between fragment 91480 and the shared closing fragment
                // 31693.
                return StringResources.GetString(91480) + Extensions.ToStringEx(SearchForm) + StringResources.GetString(31693);
            }
        }
    }
}
