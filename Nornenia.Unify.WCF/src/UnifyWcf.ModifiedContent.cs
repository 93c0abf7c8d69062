/*
 * Turns a changed repository item into a feed entry. Each method fills a dictionary of placeholder
 * values, runs a title template and a body template through ReplacePlaceholders, returns the body
 * and hands the title back through the out parameter. Two methods read search results, whose data
 * sits in a loosely typed ExtraFields list; the third reads a FulltextItem with typed properties.
 * Each method chooses between created and modified templates. It resolves the responsible user to
 * a link through CallNorneniaWcf and BuildUserLink when an id is present, and otherwise falls back
 * to a stored name. Date and time values are added only when the dates are known.
 */
namespace Nornenia.Unify.WCF
{
    using Nornenia.WCF;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SqlClient;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Syndication;
    using System.Web;
    using System.Data.Common;
    using Nornenia.API;
    using inPoint.Web.Secure;
    using System.Data.OleDb;
    using Nornenia.Unify.Common;

    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {

        /// <summary>
        /// Builds a folder entry from a search result. FeedTemplates must hold all four folder
        /// title and body templates, or the indexer at the end throws KeyNotFoundException.
        /// </summary>
        protected string getModifiedFolderContent(Dictionary<SystemLocalization.DefaultFeedTemplates, string> FeedTemplates, SearchResultItem item, out string title)
        {
            bool IsNew = false;

            // The description is found by field name. A missing field and a non-string value both
            // give null, and that null is stored as the itemdesc value.
            string desc = item.ExtraFields.FirstOrDefault(ef => ef.Name == "Description")?.Value as string;

            // Each key goes in once on every path, because Dictionary.Add throws ArgumentException
            // on a repeated key. The cusername key is added in exactly one of the branches below.
            var parameters = new Dictionary<string, string>()
            {
                { "itempath", UriLinkBuilder.BrowseItemUri(item.ItemUri, item.Breadcrumb)},
                { "itemdesc", desc}
            };

            // A date field that is missing, or that holds something other than a DateTime, becomes
            // null. A null date turns off the is-new test and leaves out its own date and time
            // placeholders.
            var createdData = item.ExtraFields.FirstOrDefault(p => p.Name == "CreatedDate")?.Value as DateTime?;
            var modifiedData = item.ExtraFields.FirstOrDefault(p => p.Name == "ModifiedDate")?.Value as DateTime?;

            // An item counts as new when it was last modified less than 15 seconds after it was
            // created. Created 10:00:00 and modified 10:00:10 gives 10 s, so the created templates
            // apply; modified 10:00:20 gives 20 s, so the modified templates apply. A modified
            // date earlier than the created date gives a negative span, which also counts as new.
            if (createdData != null && modifiedData != null && modifiedData - createdData < TimeSpan.FromSeconds(15))
            {
                IsNew = true;

                var cUserId = item.ExtraFields.FirstOrDefault(p => p.Name == "CreatedById");
                if (cUserId != null && cUserId.Value != null)
                {
                    // Convert.ToInt32 accepts numbers and numeric strings and throws on anything
                    // else. The name fallback is therefore reached only when the field or its
                    // value is absent.
                    int userid = System.Convert.ToInt32(cUserId.Value);

                    // The lambda finds the user by numeric id and takes its user_guid. It then
                    // fetches the security user for that guid from a new SecServer and asks the
                    // user manager for the UserInfo that BuildUserLink turns into the cusername
                    // value.
                    var ui = this.CallNorneniaWcf<UserInfo>("/Users/" + userid, x => {
                        var u = x.UserFind(userid);

                        SecUser sucr = new SecServer(true).GetSecurityUser(u.user_guid);


                        IUser UserManager = x.UserGetUserManager();
                        return UserManager.Info(sucr);
                    });

                    parameters.Add("cusername", BuildUserLink(ui, item.Breadcrumb));
                }
                else
                {
                    // Without an id, the stored creator name is used as plain text. A missing
                    // field and a non-string value both fall back to the fixed string.
                    var cUserName = item.ExtraFields.FirstOrDefault(p => p.Name == "CreatedByName");
                    if (cUserName != null)
                    {
                        parameters.Add("cusername", cUserName.Value as string ?? "Неизвестен");
                    }
                    else
                    {
                        parameters.Add("cusername", "Неизвестен");
                    }
                }
            }
            else
            {
                // Items not judged new name the last modifier instead. The same id-then-name
                // fallback applies as in the creator branch.
                var uId = item.ExtraFields.FirstOrDefault(p => p.Name == "ModifiedById");
                if (uId != null && uId.Value != null)
                {
                    int userid = System.Convert.ToInt32(uId.Value);
                    // An id of 0 is replaced by 1 before the lookup, so user 1 is resolved in its
                    // place.
                    if (userid == 0)
                        userid = 1;

                    var ui = this.CallNorneniaWcf<UserInfo>("/Users/" + userid, x => {
                        var u = x.UserFind(userid);

                        SecUser sucr = new SecServer(true).GetSecurityUser(u.user_guid);

                        IUser UserManager = x.UserGetUserManager();
                        return UserManager.Info(sucr);
                    });

                    parameters.Add("cusername", BuildUserLink(ui, item.Breadcrumb));
                }
                else
                {
                    var uName = item.ExtraFields.FirstOrDefault(p => p.Name == "ModifiedByName");
                    if (uName != null)
                    {
                        parameters.Add("cusername", uName.Value as string ?? "Неизвестен");
                    }
                    else
                    {
                        parameters.Add("cusername", "Неизвестен");
                    }
                }
            }

            if (createdData != null)
            {
                // ToLongDateString and ToLongTimeString use the current culture, so the wording
                // follows the culture of the thread serving the call.
                parameters.Add("itemcrtdate", createdData.Value.ToLongDateString());
                parameters.Add("itemcrttime", createdData.Value.ToLongTimeString());
            }

            if (modifiedData != null)
            {
                parameters.Add("itemmoddate", modifiedData.Value.ToLongDateString());
                parameters.Add("itemmodtime", modifiedData.Value.ToLongTimeString());
            }

            // Title and body share the same IsNew choice and the same parameters, so both describe
            // the same event.
            title = ReplacePlaceholders(IsNew ? FeedTemplates[SystemLocalization.DefaultFeedTemplates.FolderIsCreatedTextTitle] : FeedTemplates[SystemLocalization.DefaultFeedTemplates.FolderIsModifiedTextTitle], parameters);
            return ReplacePlaceholders(IsNew ? FeedTemplates[SystemLocalization.DefaultFeedTemplates.FolderIsCreatedTextBody] : FeedTemplates[SystemLocalization.DefaultFeedTemplates.FolderIsModifiedTextBody], parameters);
        }

        /// <summary>
        /// Builds a document entry. It differs from the folder version in three ways: a 5-second
        /// new-item window, an extra itemlnk placeholder, and the document templates, all four of
        /// which must be present in FeedTemplates.
        /// </summary>
        protected string getModifiedDocumentContent(Dictionary<SystemLocalization.DefaultFeedTemplates, string> FeedTemplates, SearchResultItem item, out string title)
        {
            bool IsNew = false;
            string desc = item.ExtraFields.FirstOrDefault(ef => ef.Name == "Description")?.Value as string;

            // The description is appended directly onto the caller's item.Breadcrumb with no
            // separator, and a null description appends nothing. itempath, the user links below
            // and any later reader of that item see the extended breadcrumb.
            item.Breadcrumb = item.Breadcrumb + "" + (desc);

            // itemlnk is built from the item URI alone, while itempath also uses the breadcrumb.
            var parameters = new Dictionary<string, string>()
            {
                { "itempath", UriLinkBuilder.BrowseItemUri(item.ItemUri, item.Breadcrumb)},
                { "itemdesc", desc},
                { "itemlnk", BuildItemLink(item.ItemUri)}
            };

            var createdData = item.ExtraFields.FirstOrDefault(p => p.Name == "CreatedDate")?.Value as DateTime?;
            var modifiedData = item.ExtraFields.FirstOrDefault(p => p.Name == "ModifiedDate")?.Value as DateTime?;

            // Documents use a 5-second window. Created 10:00:00 and modified 10:00:03 counts as
            // new, while 10:00:10, which would be new for a folder, counts as modified here.
            if (createdData != null && modifiedData != null && modifiedData - createdData < TimeSpan.FromSeconds(5))
            {
                IsNew = true;

                var cUserId = item.ExtraFields.FirstOrDefault(p => p.Name == "CreatedById");
                if (cUserId != null && cUserId.Value != null)
                {
                    int userid = System.Convert.ToInt32(cUserId.Value);

                    // This is the same lookup chain as in the folder method. BuildUserLink
                    // receives the breadcrumb after the description was appended.
                    var ui = this.CallNorneniaWcf<UserInfo>("/Users/" + userid, x => {
                        var u = x.UserFind(userid);

                        SecUser sucr = new SecServer(true).GetSecurityUser(u.user_guid);

                        IUser UserManager = x.UserGetUserManager();

                        return UserManager.Info(sucr);
                    });

                    parameters.Add("cusername", BuildUserLink(ui, item.Breadcrumb));
                }
                else
                {
                    var cUserName = item.ExtraFields.FirstOrDefault(p => p.Name == "CreatedByName");
                    if (cUserName != null)
                    {
                        parameters.Add("cusername", cUserName.Value as string ?? "Неизвестен");
                    }
                    else
                    {
                        parameters.Add("cusername", "Неизвестен");
                    }
                }
            }
            else
            {
                var uId = item.ExtraFields.FirstOrDefault(p => p.Name == "ModifiedById");
                if (uId != null && uId.Value != null)
                {
                    int userid = System.Convert.ToInt32(uId.Value);
                    // As in the folder method, a zero modifier id is looked up as user 1.
                    if (userid == 0)
                        userid = 1;

                    var ui = this.CallNorneniaWcf<UserInfo>("/Users/" + userid, x => {
                        var u = x.UserFind(userid);

                        SecUser sucr = new SecServer(true).GetSecurityUser(u.user_guid);

                        IUser UserManager = x.UserGetUserManager();

                        return UserManager.Info(sucr);
                    });

                    parameters.Add("cusername", BuildUserLink(ui, item.Breadcrumb));
                }
                else
                {
                    var uName = item.ExtraFields.FirstOrDefault(p => p.Name == "ModifiedByName");
                    if (uName != null)
                    {
                        parameters.Add("cusername", uName.Value as string ?? "Неизвестен");
                    }
                    else
                    {
                        parameters.Add("cusername", "Неизвестен");
                    }
                }
            }

            if (createdData != null)
            {
                parameters.Add("itemcrtdate", createdData.Value.ToLongDateString());
                parameters.Add("itemcrttime", createdData.Value.ToLongTimeString());
            }

            if (modifiedData != null)
            {
                parameters.Add("itemmoddate", modifiedData.Value.ToLongDateString());
                parameters.Add("itemmodtime", modifiedData.Value.ToLongTimeString());
            }

            // The created or modified document templates are chosen by the 5-second test above.
            title = ReplacePlaceholders(IsNew ? FeedTemplates[SystemLocalization.DefaultFeedTemplates.DocumentIsCreatedTextTitle] : FeedTemplates[SystemLocalization.DefaultFeedTemplates.DocumentIsModifiedTextTitle], parameters);
            return ReplacePlaceholders(IsNew ? FeedTemplates[SystemLocalization.DefaultFeedTemplates.DocumentIsCreatedTextBody] : FeedTemplates[SystemLocalization.DefaultFeedTemplates.DocumentIsModifiedTextBody], parameters);
        }

        /// <summary>
        /// Builds a folder or document entry from a FulltextItem. Typed properties replace the
        /// ExtraFields lookups, and the created-or-modified choice comes from fItem.IsNew instead
        /// of comparing dates.
        /// </summary>
        protected string getModifiedContent(Dictionary<SystemLocalization.DefaultFeedTemplates, string> FeedTemplates, FulltextItem fItem, out string title)
        {

            // Here itemdesc holds the item's name, not a description field.
            var parameters = new Dictionary<string, string>()
            {
                { "itempath", UriLinkBuilder.BrowseItemUri(fItem.ItemUri, fItem.Breadcrumb)},
                { "itemdesc", fItem.Name}
            };

            bool IsNew = fItem.IsNew;

            if (IsNew)
            {
                // Only a positive creator id starts the user lookup. A zero or negative id uses
                // CreatedByName, or the fixed string when that is null.
                if (fItem.CreatedById > 0)
                {
                    var ui = this.CallNorneniaWcf<UserInfo>("/Users/" + fItem.CreatedById, x => {
                        var u = x.UserFind(fItem.CreatedById);

                        SecUser sucr = new SecServer(true).GetSecurityUser(u.user_guid);
                        
                        IUser UserManager = x.UserGetUserManager();

                        return UserManager.Info(sucr);
                    });

                    parameters.Add("cusername", BuildUserLink(ui, fItem.Breadcrumb));
                }
                else
                    parameters.Add("cusername", fItem.CreatedByName ?? "Неизвестен");
            }
            else
            {
                // Only a positive modifier id is resolved, and no 0-to-1 substitution is made
                // here, unlike in the search-result methods. Any other id takes the else branch
                // below.
                if (fItem.ModifiedById > 0)
                {
                    var ui = this.CallNorneniaWcf<UserInfo>("/Users/" + fItem.ModifiedById, x => {
                        var u = x.UserFind(fItem.ModifiedById);

                        SecUser sucr = new SecServer(true).GetSecurityUser(u.user_guid);

                        IUser UserManager = x.UserGetUserManager();

                        return UserManager.Info(sucr);
                    });

                    parameters.Add("cusername", BuildUserLink(ui, fItem.Breadcrumb));
                }
                else
                    parameters.Add("cusername", fItem.CreatedByName ?? "Неизвестен");
            }

            // DateTime.MinValue marks an unknown date, and such a date adds no date or time
            // placeholders.
            if (fItem.CreatedDate != DateTime.MinValue)
            {
                parameters.Add("itemcrtdate", fItem.CreatedDate.ToLongDateString());
                parameters.Add("itemcrttime", fItem.CreatedDate.ToLongTimeString());
            }

            if (fItem.ModifiedDate != DateTime.MinValue)
            {
                parameters.Add("itemmoddate", fItem.ModifiedDate.ToLongDateString());
                parameters.Add("itemmodtime", fItem.ModifiedDate.ToLongTimeString());
            }

            // Only Document items get itemlnk and the document templates. Every other ElementType
            // falls through to the folder templates below.
            if (fItem.ItemType == ElementType.Document)
            {
                parameters.Add("itemlnk", BuildItemLink(fItem.ItemUri));

                title = ReplacePlaceholders(IsNew ? FeedTemplates[SystemLocalization.DefaultFeedTemplates.DocumentIsCreatedTextTitle] : FeedTemplates[SystemLocalization.DefaultFeedTemplates.DocumentIsModifiedTextTitle], parameters);
                return ReplacePlaceholders(IsNew ? FeedTemplates[SystemLocalization.DefaultFeedTemplates.DocumentIsCreatedTextBody] : FeedTemplates[SystemLocalization.DefaultFeedTemplates.DocumentIsModifiedTextBody], parameters);

            }

            // Reached for every item type other than Document, and chosen by the same IsNew flag
            // as the document case.
            title = ReplacePlaceholders(IsNew ? FeedTemplates[SystemLocalization.DefaultFeedTemplates.FolderIsCreatedTextTitle] : FeedTemplates[SystemLocalization.DefaultFeedTemplates.FolderIsModifiedTextTitle], parameters);
            return ReplacePlaceholders(IsNew ? FeedTemplates[SystemLocalization.DefaultFeedTemplates.FolderIsCreatedTextBody] : FeedTemplates[SystemLocalization.DefaultFeedTemplates.FolderIsModifiedTextBody], parameters);
           
        }
    }
}
