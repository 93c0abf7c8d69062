/*
 * Checks that a JSON patch replace on a folder template DTO converts the incoming JSON number to
 * the DTO's int property.
 */
using inPoint.Common.HierarchyItemUtils;
using inPoint.Core.API.Templates;
using inPoint.Plugins.CommandAction.FolderTemplates;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CoreApi.Tests
{
    /// <summary>JSON patch operations on a folder template (FolderTemplateAdapter).</summary>
    public class FolderTemplateAdapterTests
    {
        [Fact]
        public void ReplaceWritesAJsonNumberToAnIntProperty()
        {
            var template = new FolderTemplateDTOWithSummary();
            // The adapter gets a format fetcher that answers null for every lookup, so no format
            // data can take part in the replace.
            var adapter = new FolderTemplateAdapter(new FolderTemplate(), new NoFormats(), new ElementFieldParser());
            // A JSON number arrives as a long.
            var operation = JObject.Parse("{\"op\":\"replace\",\"path\":\"/Id\",\"value\":7}").ToObject<Operation>();

            // The value 7 arrives as a long, so the replace has to convert it before assigning Id.
            adapter.Replace(operation, template);

            Assert.Equal(7, template.Id);
        }

        private class NoFormats : inPoint.Core.API.Shared.IElementFormatFetcher
        {
            public Nornenia.Unify.Common.ElementFormat GetElementFormatByItemUri(string itemUri) => null;
            public Nornenia.Unify.Common.ElementFormat GetElementFormat(int formatId) => null;
        }
    }
}
