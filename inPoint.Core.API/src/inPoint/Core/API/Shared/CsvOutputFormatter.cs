/*
 * Writes API results as semicolon-delimited CSV for responses negotiated as text/csv.
 * WriteResponseBodyAsync opens a writer on the response body and emits a "sep=;" row. It then
 * sends a list of dictionaries to the key-based writer and any other object to the type-based
 * writer, and flushes before both writers are disposed.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace inPoint.Core.API.Shared {
    public class CsvOutputFormatter : TextOutputFormatter {
        public CsvOutputFormatter() {
            // Clearing first leaves text/csv as the only media type this formatter handles.
            SupportedMediaTypes.Clear();
            SupportedMediaTypes.Add("text/csv");

            SupportedEncodings.Add(Encoding.UTF8);
            SupportedEncodings.Add(Encoding.Unicode);
        }

        public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding) {
            if (context == null) {
                throw new ArgumentNullException(nameof(context));
            }
            if (selectedEncoding == null) {
                throw new ArgumentNullException(nameof(selectedEncoding));
            }

            var writerFactory = context.WriterFactory;
            var response = context.HttpContext.Response;

            using (var _sw = writerFactory(response.Body, selectedEncoding))
            using (var _cw = new CsvWriter(_sw, new CsvConfiguration(CultureInfo.CurrentCulture) {
                Delimiter = ";",
                Encoding = Encoding.UTF8
            })) {
                // The "sep=;" row is written unquoted so that spreadsheet tools pick up the
                // delimiter.
                _cw.WriteField("sep=" + _cw.Configuration.Delimiter, false);
                await _cw.NextRecordAsync();

                // This is an exact type match, so any other dictionary collection goes to the
                // type-based writer instead.
                if (context.ObjectType == typeof(List<IDictionary<string, object>>)) {
                    await writeCSV((context.Object as List<IDictionary<string, object>>), _cw);
                } else {
                    await writeCSV(context.ObjectType, context.Object, _cw);
                }

                await _cw.FlushAsync();
            };
        }

        private async Task writeCSV(IEnumerable<IDictionary<string, object>> context, CsvWriter cw) {
            if (!context.Any()) {
                return;
            }

            // Columns come from the first dictionary only, without "$type". For example, if the
            // first item is {a, b, $type} and the second is {a, c}, the header is "a;b" and the
            // second row gets a value for a and an empty b.
            List<string> keys = context.First().Keys.Except(new string[] { "$type" }).ToList();

            foreach (var item in keys) {
                cw.WriteField<string>(item);
            }

            await cw.NextRecordAsync();

            foreach (var item in context) {
                foreach (var key in keys) {
                    if (item.ContainsKey(key)) {
                        cw.WriteField<object>(item[key]);
                    } else {
                        // An empty field keeps the following columns aligned with the header.
                        cw.WriteField((string)null);
                    }
                }

                await cw.NextRecordAsync();
            }
        }

        private async Task writeCSV(Type type, object context, CsvWriter cw) {
            // Any collection type (other than string) is written one row per item; other types
            // take the single-record branch.
            if (typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string)) {
                cw.WriteRecords(context as IEnumerable);
            } else {
                // A single object is written as a header built from its type, followed by one
                // record.
                cw.WriteHeader(type);
                await cw.NextRecordAsync();
                cw.WriteRecord<object>(context);
            }
        }
    }
}
