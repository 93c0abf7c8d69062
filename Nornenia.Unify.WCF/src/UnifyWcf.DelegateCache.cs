/*
 * Gathers small one-argument helpers: predicates on link types, site types, source EIDs, field
 * view settings and reminders; selectors that return names, dates, max lengths and ACL right
 * synonyms; factories that build WCF service clients from a binding and address; and builders that
 * join resource strings. Most members take one item and return a property or a comparison, which
 * fits LINQ selectors and predicates. Several groups of members share identical bodies under
 * different names. The note-date members keep their child selector in shared fields that are set
 * on first use and reused on later calls.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using System.Linq;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Security;
using wpcommon;
using workplace.server.docdeskmodule;
using Nornenia.Unify.WCF.AxonivyHSService;
using Messages;
using ItemLink = Nornenia.Unify.Common.ItemLink;
using TreeItem = Nornenia.Unify.Common.TreeItem;
using SiteItem = Nornenia.Unify.Common.SiteItem;
using Reminder = Nornenia.Unify.Common.Reminder;
using HierarchyDocument = Nornenia.Unify.Common.HierarchyDocument;
using ElementLink = workplace.server.docdeskmodule.ElementLink; using DocumentRights = Nornenia.Security.DocumentRights;


namespace Nornenia.Unify.WCF
{
   public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// True only when LinkType equals Default; Reference, External and every other type
            /// give false, and a null link throws NullReferenceException.
            /// </summary>
            internal bool IsDefaultLinkType(ItemLink link)
            {
                return link.LinkType == ItemLinkType.Default;
            }

            internal bool IsDefaultLinkTypeAlt(ItemLink link)
            {
                return link.LinkType == ItemLinkType.Default;
            }

            internal bool IsLinkTypeOne(ItemLink link)
            {
                return link.LinkType == ItemLinkType.Reference;
            }

            /// <summary>
            /// Places the AxonivyV70IsInUse flag, converted with ToStringEx, between two resource
            /// strings, and reads the flag again on every call.
            /// </summary>
            internal string BuildAxonivyVersionText()
            {
                return StringResources.GetString(86700) + ConfigurationFileManager.AxonivyV70IsInUse.ToStringEx() + StringResources.GetString(31693);
            }

            /// <summary>
            /// Builds a new client on each call; WCF clients hold a channel, so the caller owns the
            /// returned client and must close or abort it.
            /// </summary>
            internal TaskServiceClient CreateServiceClient(Binding binding, EndpointAddress address)
            {
                return new TaskServiceClient(binding, address);
            }

            internal HSServiceClient CreateHsServiceClient(Binding binding, EndpointAddress address)
            {
                return new HSServiceClient(binding, address);
            }

            internal string BuildAxonivyVersionTextAlt()
            {
                return StringResources.GetString(86700) + ConfigurationFileManager.AxonivyV70IsInUse.ToStringEx() + StringResources.GetString(31693);
            }

            /// <summary>
            /// Returns an HsServiceChannelFactory rather than a client, so the caller opens
            /// channels from it and owns its lifetime.
            /// </summary>
            internal HsServiceChannelFactory CreateSecondaryServiceClient(Binding binding, EndpointAddress address)
            {
                return new HsServiceChannelFactory(binding, address);
            }

            internal HSServiceClient CreateHsServiceClientAlt(Binding binding, EndpointAddress address)
            {
                return new HSServiceClient(binding, address);
            }

            internal HSServiceClient CreateHsServiceClientSecond(Binding binding, EndpointAddress address)
            {
                return new HSServiceClient(binding, address);
            }

            internal HSServiceClient CreateHsServiceClientThird(Binding binding, EndpointAddress address)
            {
                return new HSServiceClient(binding, address);
            }

            /// <summary>
            /// Only null and "" count as blank; a string of spaces such as " " returns false.
            /// </summary>
            internal bool IsBlankString(string value)
            {
                return string.IsNullOrEmpty(value);
            }

            internal bool IsBlankText(string value)
            {
                return string.IsNullOrEmpty(value);
            }

            /// <summary>
            /// Passes the value, a fixed false flag, a null argument and a resource string to the
            /// outer static ParseItemUri and returns its result unchanged.
            /// </summary>
            internal ItemURI ParseItemUri(string value)
            {
                return UnifyWcf.ParseItemUri(false, value, null, StringResources.GetString(51837));
            }

            /// <summary>
            /// Tests in two steps: the Field enum's name must start with a resource prefix, and
            /// only then is CommonName compared ordinally and case-sensitively. The static
            /// string.Equals returns false when CommonName is null.
            /// </summary>
            internal bool IsDocumentFieldNamed(DocumentFieldViewSettings settings)
            {
                if (settings.Field.ToString().StartsWith(StringResources.GetString(86789)))
                {
                    return string.Equals(settings.CommonName, StringResources.GetString(86798));
                }
                return false;
            }

            internal bool IsElementFieldNamed(ElementFieldViewSettings settings)
            {
                if (settings.Field.ToString().StartsWith(StringResources.GetString(86789)))
                {
                    return string.Equals(settings.CommonName, StringResources.GetString(86798));
                }
                return false;
            }

            /// <summary>
            /// Unlike IsDocumentFieldNamed, this calls Equals on CommonName itself, so a null
            /// CommonName throws NullReferenceException once the prefix matches.
            /// </summary>
            internal bool IsDocumentFieldNamedAlt(DocumentFieldViewSettings settings)
            {
                if (settings.Field.ToString().StartsWith(StringResources.GetString(86789)))
                {
                    return settings.CommonName.Equals(StringResources.GetString(86798));
                }
                return false;
            }

            /// <summary>
            /// Joins the key, a resource separator and the value; for key 5 and value "x" the
            /// result is "5", then the separator, then "x". A null value adds nothing after the
            /// separator.
            /// </summary>
            internal string FormatKeyValuePair(KeyValuePair<int, string> pair)
            {
                return pair.Key.ToString() + StringResources.GetString(7193) + pair.Value;
            }

            internal bool IsElementFieldNamedAlt(ElementFieldViewSettings settings)
            {
                if (settings.Field.ToString().StartsWith(StringResources.GetString(86789)))
                {
                    return settings.CommonName.Equals(StringResources.GetString(86798));
                }
                return false;
            }

            internal string FormatKeyValuePairAlt(KeyValuePair<int, string> pair)
            {
                return pair.Key.ToString() + StringResources.GetString(7193) + pair.Value;
            }

            internal string GetFieldCommonName(DocumentFieldViewSettings settings)
            {
                return settings.CommonName;
            }

            /// <summary>
            /// Returns the note's own posted_date when it has no children (a null or empty list).
            /// Otherwise it returns the latest posted_date among the direct children only. For a
            /// parent at T3 with children at T1 and T2, the result is T2 even though T3 is later.
            /// Grandchildren are not examined.
            /// </summary>
            internal DateTime GetLatestPostedDate(UserNote note)
            {
                List<UserNote> children = note.childrens;
                bool hasChildren = children != null && children.Count > 0;
                if (!hasChildren)
                {
                    return note.posted_date;
                }
                // The selector delegate bound to Instance.GetPostedDate is created on the first
                // call and stored in ChildDateSelectorOne, so later calls reuse it.
                return note.childrens.Max(ChildDateSelectorOne ?? (ChildDateSelectorOne = Instance.GetPostedDate));
            }

            internal DateTime GetPostedDate(UserNote note)
            {
                return note.posted_date;
            }

            internal DateTime GetLatestPostedDateAlt(UserNote note)
            {
                List<UserNote> children = note.childrens;
                bool hasChildren = children != null && children.Count > 0;
                if (!hasChildren)
                {
                    return note.posted_date;
                }
                // Same lazy pattern as above, but stored in ChildDateSelectorTwo and bound to
                // GetPostedDateAlt.
                return note.childrens.Max(ChildDateSelectorTwo ?? (ChildDateSelectorTwo = Instance.GetPostedDateAlt));
            }

            internal DateTime GetPostedDateAlt(UserNote note)
            {
                return note.posted_date;
            }

            /// <summary>
            /// A null child list is left as it is. Otherwise the list is emptied in place, so every
            /// holder of the same list reference sees it empty, while the removed notes themselves
            /// are not changed.
            /// </summary>
            internal void ClearChildren(UserNote note)
            {
                List<UserNote> children = note.childrens;
                if (children == null)
                {
                    return;
                }
                children.Clear();
            }

            internal DateTime GetLatestPostedDateSecond(UserNote note)
            {
                List<UserNote> children = note.childrens;
                bool hasChildren = children != null && children.Count > 0;
                if (!hasChildren)
                {
                    return note.posted_date;
                }
                // Uses its own field, ChildDateSelectorThree, so each of the three latest-date
                // methods holds its own cached delegate.
                return note.childrens.Max(ChildDateSelectorThree ?? (ChildDateSelectorThree = Instance.GetPostedDateSecond));
            }

            internal DateTime GetPostedDateSecond(UserNote note)
            {
                return note.posted_date;
            }

            /// <summary>
            /// Tests only whether the nullable DocumentField has a value; its content is not
            /// inspected.
            /// </summary>
            internal bool HasDocumentField(SearchResultItemExtraField field)
            {
                return field.DocumentField.HasValue;
            }

            internal bool HasElementField(SearchResultItemExtraField field)
            {
                return field.ElementField.HasValue;
            }

            internal bool HasMailField(SearchResultItemExtraField field)
            {
                return field.MailField.HasValue;
            }

            internal string GetFolderRightSynonym(FolderAcl acl)
            {
                return acl.RightSynonym;
            }

            internal string GetDocumentRightSynonym(DocumentAcl acl)
            {
                return acl.RightSynonym;
            }

            /// <summary>
            /// Every FolderRights value other than Root passes; to a LINQ Where this acts as a
            /// filter that removes only Root.
            /// </summary>
            internal bool IsNotRootFolderRight(FolderRights right)
            {
                return right != FolderRights.Root;
            }

            /// <summary>
            /// Maps a single right to its ACL object through FolderAcl.GetFolderAcl; its
            /// RightSynonym is then read by the synonym selectors below.
            /// </summary>
            internal FolderAcl ToFolderAcl(FolderRights right)
            {
                return FolderAcl.GetFolderAcl(right);
            }

            internal string GetFolderRightSynonymAlt(FolderAcl acl)
            {
                return acl.RightSynonym;
            }

            internal DocumentAcl ToDocumentAcl(DocumentRights right)
            {
                return DocumentAcl.GetDocumentAcl(right);
            }

            internal string GetDocumentRightSynonymAlt(DocumentAcl acl)
            {
                return acl.RightSynonym;
            }

            internal string GetElementName(ElementLink link)
            {
                return link.Name;
            }

            internal string GetElementNameAlt(ElementLink link)
            {
                return link.Name;
            }

            internal DateTime GetElementCreatedOn(ElementLink link)
            {
                return link.CreatedOn;
            }

            internal DateTime GetElementCreatedOnAlt(ElementLink link)
            {
                return link.CreatedOn;
            }

            internal DateTime GetElementCreatedOnSecond(ElementLink link)
            {
                return link.CreatedOn;
            }

            /// <summary>
            /// Compares ordinally and ignores case, so "ABC" matches "abc"; a null Name gives false
            /// instead of throwing.
            /// </summary>
            internal bool IsNamedElement(ElementLink link)
            {
                return string.Equals(link.Name, StringResources.GetString(66188), StringComparison.OrdinalIgnoreCase);
            }

            internal DateTime GetElementCreatedOnThird(ElementLink link)
            {
                return link.CreatedOn;
            }

            internal bool IsFolderReminder(Reminder reminder)
            {
                return reminder.IsFolder;
            }

            internal bool IsDocumentReminder(Reminder reminder)
            {
                return reminder.IsDocument;
            }

            internal string GetElementNameSecond(ElementLink link)
            {
                return link.Name;
            }

            internal string GetElementNameThird(ElementLink link)
            {
                return link.Name;
            }

            /// <summary>
            /// Passes the nullable date through, so a resource with no date yields null rather than
            /// a default value.
            /// </summary>
            internal DateTime? GetResourceDate(MyUserResource resource)
            {
                return resource.Date;
            }

            internal int GetDocumentMaxLength(DocumentFieldViewSettings settings)
            {
                return settings.MaxLength;
            }

            internal int GetElementMaxLength(ElementFieldViewSettings settings)
            {
                return settings.MaxLength;
            }

            internal int GetDocumentMaxLengthAlt(DocumentFieldViewSettings settings)
            {
                return settings.MaxLength;
            }

            internal int GetElementMaxLengthAlt(ElementFieldViewSettings settings)
            {
                return settings.MaxLength;
            }

            /// <summary>
            /// True for a null or empty SourceEid; whitespace counts as a present EID.
            /// </summary>
            internal bool HasNoSourceEid(ItemLink link)
            {
                return string.IsNullOrEmpty(link.SourceEid);
            }

            internal bool HasNoSourceEidAlt(ItemLink link)
            {
                return string.IsNullOrEmpty(link.SourceEid);
            }

            /// <summary>
            /// Both conditions are needed: a Default or Reference link with an EID gives false, and
            /// so does an External link whose SourceEid is null or empty.
            /// </summary>
            internal bool HasSourceEidForLinkTypeTwo(ItemLink link)
            {
                if (link.LinkType == ItemLinkType.External)
                {
                    return !string.IsNullOrEmpty(link.SourceEid);
                }
                return false;
            }

            internal bool HasSourceEid(ItemLink link)
            {
                return !string.IsNullOrEmpty(link.SourceEid);
            }

            internal string GetDocumentWebDavName2(HierarchyDocument document)
            {
                return document.WebDavName;
            }

            /// <summary>
            /// Fetches the hierarchy services anew on each call rather than keeping a copy in this
            /// class.
            /// </summary>
            internal HierarchyModule.Services GetHierarchyServices()
            {
                return HierarchyModule.HierarchyModule.GetServices();
            }

            /// <summary>
            /// Matches Personal only; Shared, Project and Template sites give false.
            /// </summary>
            internal bool IsSiteTypeOne(SiteItem site)
            {
                return site.SiteType == HierarchySiteType.Personal;
            }

            internal bool IsSiteTypeFive(SiteItem site)
            {
                return site.SiteType == HierarchySiteType.Shared;
            }

            internal bool IsSiteTypeOneAlt(SiteItem site)
            {
                return site.SiteType == HierarchySiteType.Personal;
            }

            internal ItemURI CreateItemUri(string value)
            {
                return new ItemURI(value);
            }

            /// <summary>
            /// Convert.ToInt32 turns "42" into 42, returns 0 for a null key, throws FormatException
            /// for non-numeric text and throws OverflowException for values outside the Int32
            /// range.
            /// </summary>
            internal int GetItemUriPrimaryKey(ItemURI itemUri)
            {
                return Convert.ToInt32(itemUri.FirstPrimaryKeyAsString);
            }

            internal bool IsSiteTypeOneSecond(SiteItem site)
            {
                return site.SiteType == HierarchySiteType.Personal;
            }

            internal bool IsSiteTypeOneThird(SiteItem site)
            {
                return site.SiteType == HierarchySiteType.Personal;
            }

            internal bool IsSiteTypeOneFourth(SiteItem site)
            {
                return site.SiteType == HierarchySiteType.Personal;
            }

            internal bool HasSourceEidAlt(ItemLink link)
            {
                return !string.IsNullOrEmpty(link.SourceEid);
            }

            /// <summary>
            /// Returns the outer FieldLabels dictionary itself, not a copy, so any change a caller
            /// makes is seen by every other user of it.
            /// </summary>
            internal Dictionary<int, Tuple<string, string, string>> GetCachedTupleMap()
            {
                return UnifyWcf.FieldLabels;
            }

            internal bool HasNoSourceEidSecond(ItemLink link)
            {
                return string.IsNullOrEmpty(link.SourceEid);
            }

            /// <summary>
            /// True only for exactly zero children.
            /// </summary>
            internal bool HasNoChildren(TreeItem item)
            {
                return item.NumberOfChildren == 0;
            }

            /// <summary>
            /// Parses treeItem.ItemURI into a new ItemURI on each call and pairs it with the item,
            /// so later filters such as IsLinkItself can read the parsed form without parsing
            /// again.
            /// </summary>
            internal ItemWithUri<TreeItem, ItemURI> WrapTreeItemWithUri(TreeItem treeItem)
            {
                return new ItemWithUri<TreeItem, ItemURI>(treeItem, new ItemURI(treeItem.ItemURI));
            }

            internal bool IsLinkItself(ItemWithUri<TreeItem, ItemURI> item)
            {
                // Reads IsLinkItselve from the parsed URI built by WrapTreeItemWithUri, not from
                // the raw tree item.
                return item.itemURI.IsLinkItselve;
            }

            internal bool HasNoSourceEidThird(ItemLink link)
            {
                return string.IsNullOrEmpty(link.SourceEid);
            }

            internal string GetTreeItemWebDavName(TreeItem item)
            {
                return item.WebDavName;
            }

            internal bool IsSiteTypeFiveAlt(SiteItem site)
            {
                return site.SiteType == HierarchySiteType.Shared;
            }

            /// <summary>
            /// Fills a resource template with a second resource string at index 0; string.Format
            /// throws FormatException if the template refers to an index above 0.
            /// </summary>
            internal string BuildFormattedMessage()
            {
                return string.Format(StringResources.GetString(55778), StringResources.GetString(86813));
            }

            /// <summary>
            /// Both LinkType and LinkItemType must equal their enum defaults, the members with
            /// value zero; if either differs the result is false. LinkItemType is examined only
            /// when LinkType matches.
            /// </summary>
            internal bool IsLinkItemOfTypeZero(ElementLink link)
            {
                if (link.LinkType == default(Nornenia.Archive.API.LinkType))
                {
                    return link.LinkItemType == default(Nornenia.Archive.API.LinkItemType);
                }
                return false;
            }

            internal string GetTreeItemWebDavNameAlt(TreeItem item)
            {
                return item.WebDavName;
            }

            /// <summary>
            /// Matches Project sites only.
            /// </summary>
            internal bool IsSiteTypeThree(SiteItem site)
            {
                return site.SiteType == HierarchySiteType.Project;
            }

            /// <summary>
            /// Matches Template sites only.
            /// </summary>
            internal bool IsSiteTypeSix(SiteItem site)
            {
                return site.SiteType == HierarchySiteType.Template;
            }

            /// <summary>
            /// Returns WebDavName as stored; a null name is passed through to the caller.
            /// </summary>
            internal string GetTreeItemWebDavNameSecond(TreeItem item)
            {
                return item.WebDavName;
            }
        }
    }
}
