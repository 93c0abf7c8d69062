/*
 * Output formatter that writes a sequence of Ical.Net CalendarEvent objects as a single iCalendar
 * document for the application/ical and text/calendar media types. CanWriteType accepts
 * IEnumerable<CalendarEvent> or any type that implements it. WriteResponseBodyAsync wraps the
 * events in a Calendar with a fixed product id and version 2.0, serializes the whole calendar to a
 * string, and then writes that string through the context's writer factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.Serialization;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Net.Http.Headers;

namespace inPoint.Core.API.Shared
{
	public class iCalFormatter : TextOutputFormatter
	{
		public iCalFormatter()
		{
			SupportedMediaTypes.Add(new MediaTypeHeaderValue(ApiHelper.ContentType.ApplicationIcal));
			SupportedMediaTypes.Add(new MediaTypeHeaderValue(ApiHelper.ContentType.TextCalendar));

			// UTF-8 is listed first, so it is the default when the request states no charset
			// preference.
			SupportedEncodings.Add(System.Text.Encoding.UTF8);
			SupportedEncodings.Add(System.Text.Encoding.Unicode);
		}

		protected override bool CanWriteType(Type type)
		{
			if (type == null)
			{
				return false;
			}

			// The first test covers the interface type itself, because GetInterfaces on an
			// interface does not return that interface; concrete types such as List<CalendarEvent>
			// pass through the second test.
			if (type == typeof(IEnumerable<CalendarEvent>) ||
				type.GetInterfaces().Any(t => t == typeof(IEnumerable<CalendarEvent>)))
			{
				return true;
			}

			return false;
		}

		public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context, System.Text.Encoding selectedEncoding)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (selectedEncoding == null)
				throw new ArgumentNullException(nameof(selectedEncoding));

			var calendar = new Ical.Net.Calendar
			{
				ProductId = "-//HP InControl//Inpoint",
				Version = "2.0"
			};

			// The object is cast back to the sequence type that CanWriteType already accepted.
			calendar.Events.AddRange(context.Object as IEnumerable<CalendarEvent>);

			var serializer = new CalendarSerializer();
			// The entire calendar is built in memory as one string before any byte reaches the
			// response.
			var serialized = serializer.SerializeToString(calendar);

			// The writer is flushed asynchronously, writing the text into the response body in the
			// encoding chosen during content negotiation.
			using (var writer = context.WriterFactory(context.HttpContext.Response.Body, selectedEncoding))
			{
				await writer.WriteAsync(serialized);
				await writer.FlushAsync();
			}
		}
	}
}
