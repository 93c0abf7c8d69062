/*
 * Drives the search box Services through creating, updating, publishing, listing and deleting
 * forms on the test database. Each test works under a fresh random user id from
 * SearchBox.NewUserId and deletes its forms at the end, so per-user lists hold only that test's
 * forms. Forms are made through Create, and a few checks read tables directly through
 * SearchBox.Scalar.
 */
using System.Collections;
using System.Linq;
using Nornenia.API;
using SearchBoxCommon;
using workplace.AccessControlCommon;
using workplace.searchboxmodule;
using Xunit;

namespace SearchModules.Tests
{
    /// <summary>Search box: search forms, publishing and assignment, saved and recent queries, HTML.</summary>
    public class SearchFormTests
    {
        /// <summary>
        /// Returns the new form id. Description is always "d", and 1 is passed as the second
        /// argument to CreateForm.
        /// </summary>
        private static int Create(int userId, string name, FormType2 type, string xml = null)
        {
            return SearchBox.Services.CreateForm(new BasicForm { UserID = userId, Name = name, Description = "d", FormType = type, XmlDefinition = xml }, 1);
        }

        [Fact]
        public void FormIsCreatedSavedReadByNameAndDeleted()
        {
            Services s = SearchBox.Services;
            int user = SearchBox.NewUserId();
            // The user id in the name keeps it unique across runs.
            int id = Create(user, "F" + user, FormType2.SearchForm, "<def/>");

            BasicForm form = s.GetForm(id);
            // Name, XML and type are compared together in one array assert.
            Assert.Equal(new object[] { "F" + user, "<def/>", FormType2.SearchForm }, new object[] { form.Name, form.XmlDefinition, form.FormType });
            Assert.Contains(s.ListFormsInfo(FormType2.SearchForm), f => f.FormID == id);
            // The update is keyed by FormID. It changes the description and the XML definition,
            // and the XML change is checked next.
            s.UpdateForm(new BasicForm { FormID = id, Name = "F" + user, Description = "d2", XmlDefinition = "<def2/>" });
            Assert.Contains(s.ListFormsInfoWithXml(FormType2.SearchForm), f => f.FormID == id && f.XmlDefinition == "<def2/>");

            // No controls: serializing a control reads its caption, which stops at LocalizationUtility.
            s.SaveSearchFormControls(id, new SearchFormControls(), "<div/>", null);
            // The HTML is set after the controls are saved. The read below shows it is the HTML
            // that comes back.
            s.UpdateHTMLSearchForm(id, "<p/>");
            // Read back by user, form name (any case) and type through GET_FORM_OR_REP.
            SearchForm read = s.GetSearchForm(new NorneniaUserId(user), 0, "f" + user, FormType2.SearchForm);
            // The name is looked up in lower case, yet the form created as "F" is found.
            Assert.Equal(id, read.ID);
            Assert.Equal("<p/>", read.HtmlSearchForm);
            // An empty control set saves and reads back as zero controls.
            Assert.Equal(0, read.searchControls.Count);

            s.DeleteForm(id);
            // After deletion, GetForm throws GetSearchFormException instead of returning null.
            Assert.Throws<GetSearchFormException>(() => s.GetForm(id));
        }

        [Fact]
        public void FormControlsAreReadFromTheirOwnForm()
        {
            Services s = SearchBox.Services;
            int user = SearchBox.NewUserId();
            int first = Create(user, "C1", FormType2.SearchForm), second = Create(user, "C2", FormType2.SearchForm);
            // The two versions tell the two saved control sets apart.
            s.SaveSearchFormControls(first, new SearchFormControls { version = 1 }, "<div/>", null);
            s.SaveSearchFormControls(second, new SearchFormControls { version = 2 }, "<div/>", null);

            // Each form returns its own version, not the one saved last.
            Assert.Equal(new[] { 1, 2 }, new[] { s.GetSearchFormControls(first).version, s.GetSearchFormControls(second).version });
            foreach (int id in new[] { first, second })
                s.DeleteForm(id);
        }

        [Fact]
        public void PublishingAssignsTheFormAndWithdrawingRemovesTheAssignments()
        {
            Services s = SearchBox.Services;
            // The user and group ids are the two ids just below the owner's, so they are distinct
            // and tied to this run.
            int owner = SearchBox.NewUserId(), user = owner - 1, group = owner - 2;
            string name = "P" + owner;
            int id = Create(owner, name, FormType2.SearchForm);

            // One entry is a user and one is a group, so ExistsForm can be checked for each kind.
            s.PublishSearchform(id, new ArrayList { new UserGroup { userGroupID = user, userType = UserType.User }, new UserGroup { userGroupID = group, userType = UserType.Group } });
            // Publishing stores 1 in the published column.
            Assert.Equal(1, System.Convert.ToInt32(SearchBox.Scalar("SELECT published FROM nornenia.searchform WHERE form_id = " + id)));
            // USER_HAS_FORM: the owner and the assigned user have it; a group id is no user.
            Assert.True(s.ExistsForm(new NorneniaUserId(owner), name, FormType2.SearchForm));
            Assert.True(s.ExistsForm(new NorneniaUserId(user), name, FormType2.SearchForm));
            Assert.False(s.ExistsForm(new NorneniaUserId(group), name, FormType2.SearchForm));

            // Withdrawing removes the assigned user's access and every assignment row.
            s.DeletePublishedSearchform(id);
            Assert.False(s.ExistsForm(new NorneniaUserId(user), name, FormType2.SearchForm));
            // PostgreSQL count(*) is bigint, hence the long 0L.
            Assert.Equal(0L, SearchBox.Scalar("SELECT count(*) FROM nornenia.searchform_usergroup WHERE form_id = " + id));
            s.DeleteForm(id);
        }

        [Fact]
        public void SavedAndRecentQueriesAreListedPerUser()
        {
            Services s = SearchBox.Services;
            int user = SearchBox.NewUserId();
            NorneniaUserId userId = new NorneniaUserId(user);
            // A Storage form is a saved query. The two RecentQueries forms are listed apart from
            // it.
            int saved = Create(user, "saved", FormType2.Storage);
            int first = Create(user, "r1", FormType2.RecentQueries);
            int second = Create(user, "r2", FormType2.RecentQueries);

            Assert.Equal(new[] { saved }, s.GetSavedQueries(userId).Select(q => q.Id));
            // Recent queries come newest first, so the form created last leads.
            Assert.Equal(new[] { second, first }, s.GetRecentQueries(userId).Select(q => q.Id));

            // The recent queries of a form: newest first.
            SearchBox.Scalar("UPDATE nornenia.searchform SET original_sf_id = " + saved + " WHERE form_id IN (" + first + ", " + second + ")");
            Assert.Equal(new[] { second, first }, s.GetRecentFormsByOriginalSfID(new NorneniaUser(user, "u", "u", "u@example.org"), saved).Select(f => f.ID));

            // Cleans up all three forms.
            foreach (int id in new[] { saved, first, second })
                s.DeleteForm(id);
        }

        [Fact]
        public void AnEmptyFormRendersOnlyItsFrame()
        {
            // With no controls, the result starts with the frame table, and the form's own
            // HtmlSearchForm text is not part of it.
            string html = SearchBoxModule.instance().GetHtmlForm(new NorneniaUserId(1), new SearchForm { HtmlSearchForm = "<p>x</p>" }, true, new Hashtable());
            Assert.StartsWith("<table", html);
            Assert.DoesNotContain("<p>x</p>", html);
            // Without repository and level there is nothing to draw.
            string internalId;
            // Zero for repository and level gives an empty string. The out parameter must still be
            // supplied.
            Assert.Equal("", SearchBox.Services.GetHtmlForm(new NorneniaUserId(1), 0, 0, 0, false, out internalId));
        }
    }
}
