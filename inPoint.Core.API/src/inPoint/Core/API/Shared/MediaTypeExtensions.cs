using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace inPoint.Core.API.Shared
{
    public static class MediaTypeExtensions
    {
        /// <summary>
        /// Adds media types for output format to a MVC App builder
        /// </summary>
        public static IMvcBuilder AddCustomMediaTypes(this IMvcBuilder builder)
        {

            builder
                .AddMvcOptions(cb =>
                {
                    
                    // Honours the Accept header also for requests coming from browsers
                    cb.RespectBrowserAcceptHeader = true;

                    // Support CSV
                    cb.OutputFormatters.Add(new CsvOutputFormatter());
                    // The mapping lets the format key "csv" select this formatter, in addition to
                    // the Accept header.
                    cb.FormatterMappings.SetMediaTypeMappingForFormat(
                        format: "csv",
                        contentType: MediaTypeConstants.TextCsvHeaderValue);
                    
                    // Support YAML
                    cb.OutputFormatters.Add(new YamlOutputFormatter(new SerializerBuilder()
                        .WithNamingConvention(new CamelCaseNamingConvention())
                        .Build()));
                    // Only text/yaml is mapped to the "yaml" format key, not application/x-yaml.
                    cb.FormatterMappings.SetMediaTypeMappingForFormat(
                        format: "yaml",
                        contentType: MediaTypeConstants.TextYamlHeaderValue);

                    // Support XML
                    cb.OutputFormatters.Add(new XmlDataContractSerializerOutputFormatter());
                    cb.FormatterMappings.SetMediaTypeMappingForFormat(
                        format: "xml",
                        contentType: "application/xml");

                    // Support iCal (RFC 5545)
                    cb.OutputFormatters.Add(new iCalFormatter());

                })
                .AddJsonOptions(co =>
                {
                    // reference loops are ignored
                    co.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                    
                    // null values are left out
                    co.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                    
                    // serializes the enums with their names as JSON strings
                    co.SerializerSettings.Converters.Add(new StringEnumConverter());
                });
                
                return builder;
        }
    }
}
