/*
 * Data models for calendar feed tokens and calendar settings, serialized with Newtonsoft.Json
 * under fixed property names. CalendarConfig carries the token secret and two sets of text
 * templates holding brace-delimited placeholders. Each set comes pre-filled with defaults, so
 * those values stay in place when the matching key is missing from the JSON.
 */
using Newtonsoft.Json;

namespace inPoint.Core.API.Calendar
{
	public class BuildTokenResult
	{
		/// <summary>
		/// Relative URL to calendar feed
		/// </summary>
		[JsonProperty("Token")]
		public string Token { get; set; }

		/// <summary>
		/// Absolute URL to this token calendar feed
		/// </summary>
		[JsonProperty("GetCalendar")]
		public string GetCalendar { get; set; }
	}

	public class CalendarConfig
	{
		/// <summary>
		/// No default is set, so this stays null unless the configuration supplies it.
		/// </summary>
		[JsonProperty("TokenSecret")]
		public string TokenSecret { get; set; }

		/// <summary>
		/// These are the default templates for Share. Assigning a null Share replaces them with
		/// null rather than restoring the defaults.
		/// </summary>
		private CalendarConfigShareTemplates share = new CalendarConfigShareTemplates()
		{
			Location = "{officeAddress},{officeCity},{officeState} {officeZip}",
			Summary = "Office {officeName}: Visitor {visitorName} {visitorSurname} / Host {hostName} {hostSurname}",
			Description = "Visit {visitTitle} entered {visitEntered}, {visitExited}"
		};

		[JsonProperty("Share")]
		public CalendarConfigShareTemplates Share { get => share; set => share = value; }

		/// <summary>
		/// Only Summary differs from the Share defaults: it names the visitor and office but not
		/// the host.
		/// </summary>
		private CalendarConfigShareTemplates myShare = new CalendarConfigShareTemplates()
		{
			Location = "{officeAddress},{officeCity},{officeState} {officeZip}",
			Summary = "Visitor {visitorName} {visitorSurname} visiting {officeName}",
			Description = "Visit {visitTitle} entered {visitEntered}, {visitExited}"
		};
		[JsonProperty("MyShare")]
		public CalendarConfigShareTemplates MyShare { get => myShare; set => myShare = value; }
	}

	public class CalendarConfigShareTemplates
	{
		[JsonProperty("Location")]
		public string Location { get; set; }

		[JsonProperty("Summary")]
		public string Summary { get; set; }

		[JsonProperty("Description")]
		public string Description { get; set; }
	}
}
