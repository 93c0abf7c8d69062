using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using Newtonsoft.Json.Linq;
using Nornenia.API;
using NorneniaFTSearch.Stub;
using workplace.searchboxmodule;
using Xunit;

namespace SearchModules.Tests
{
    /// <summary>Search box: the fulltext helpers of a form through the NorneniaFTSearch client, answered by the stand-in.</summary>
    public class FtSearchTests
    {
        [Fact]
        public void SuggestionsAndDidYouMeanComeFromTheService()
        {
            FtDocuments documents = new FtDocuments("http://127.0.0.1:1")
            {
                Load = () => new List<JObject> { JObject.Parse("{\"title\":\"archive report\"}"), JObject.Parse("{\"title\":\"archive arch\"}") }
            };
            using (ServiceHost host = Program.Start("127.0.0.1", 9419, documents))
            {
                NorneniaFormDataAdapter adapter = new NorneniaFormDataAdapter(null, new NorneniaUser(3, "u", "u", "u@example.org"));

                DataTable suggestions = adapter.GetFullTextSuggestion("arc");
                // Both titles hold words starting with "arc"; "archive" occurs in two documents,
                // comes first and has the count "2" as a string, and "arch" follows.
                Assert.Equal(new[] { "archive", "arch" }, suggestions.Rows.Cast<DataRow>().Select(r => (string)r["text"]));
                Assert.Equal("2", suggestions.Rows[0]["count"]);

                // The misspelled "archiv" is answered with "archive", a word from the loaded
                // titles.
                Assert.Equal("archive", adapter.GetFullTextDYM("archiv").Rows[0]["text"]);
            }
        }
    }
}
