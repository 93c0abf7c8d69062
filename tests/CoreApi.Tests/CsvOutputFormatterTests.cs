/*
 * Drives CsvOutputFormatter directly with a DefaultHttpContext whose response body is a
 * MemoryStream, then splits the written text on CRLF. The output starts with a "sep=;" line naming
 * the delimiter, then a header of the property names in declaration order, then one
 * semicolon-separated row per list item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using inPoint.Core.API.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Xunit;

namespace CoreApi.Tests
{
    /// <summary>The text/csv output of the API (CsvOutputFormatter).</summary>
    public class CsvOutputFormatterTests
    {
        public class Row
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public async Task AListIsWrittenOneRowPerItemAfterTheDelimiterLine()
        {
            var http = new DefaultHttpContext();
            var body = new MemoryStream();
            http.Response.Body = body;
            var rows = new List<Row> { new Row { Name = "a", Count = 1 }, new Row { Name = "b", Count = 2 } };
            // The writer factory wraps the response body stream, so everything the formatter
            // writes ends up in body.
            var context = new OutputFormatterWriteContext(http, (s, e) => new StreamWriter(s, e), typeof(List<Row>), rows);

            // UTF8Encoding(false) writes no BOM, otherwise the first split line would begin with
            // BOM bytes and would not equal "sep=;".
            await new CsvOutputFormatter().WriteResponseBodyAsync(context, new UTF8Encoding(false));

            // RemoveEmptyEntries drops the empty piece after the final CRLF.
            string[] lines = Encoding.UTF8.GetString(body.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "sep=;", "Name;Count", "a;1", "b;2" }, lines);
        }
    }
}
