/*
 * Writes MVC action results as YAML by handing the response object to the injected YamlDotNet
 * serializer. The constructor limits the formatter to UTF-8 and UTF-16 and registers two YAML
 * media types. MVC's content negotiation picks the encoding that is passed to
 * WriteResponseBodyAsync.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Net.Http.Headers;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using YamlDotNet.Serialization;

namespace inPoint.Core.API.Shared
{
    public class YamlOutputFormatter : TextOutputFormatter
    {
        private readonly ISerializer _serializer;

        public YamlOutputFormatter(ISerializer serializer)
        {
            _serializer = serializer;

            // Clearing first drops any encodings the base class registered, so only the two added
            // here are offered, with UTF-8 listed first.
            SupportedEncodings.Clear();
            SupportedEncodings.Add(Encoding.UTF8);
            SupportedEncodings.Add(Encoding.Unicode);

            // Standard for application/x-yaml format	
            SupportedMediaTypes.Add(CustomMediaTypeNames.Application.Yaml);
            SupportedMediaTypes.Add(CustomMediaTypeNames.Text.Yaml);
        }

        public async override Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (selectedEncoding == null)
            {
                throw new ArgumentNullException(nameof(selectedEncoding));
            }

            var response = context.HttpContext.Response;
            // The writer wraps the response body stream. It is flushed asynchronously before
            // disposal so that buffered output reaches the client without a synchronous flush.
            using (var writer = context.WriterFactory(response.Body, selectedEncoding))
            {
                WriteObject(writer, context.Object);
                await writer.FlushAsync();
            }
        }
        private void WriteObject(TextWriter writer, object value)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }
            
            _serializer.Serialize(writer, value);
        }
    }
}
