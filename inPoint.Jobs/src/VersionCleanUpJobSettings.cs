/*
 * Holds version cleanup progress per tenant in a shape XmlSerializer can read and write: each
 * tenant's entry keeps the processed settings ids and two optional timestamps, which are stored as
 * UTC attribute strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common.Job;

namespace inPoint.Jobs
{
	public class VersionCleanUpJobSettings
	{
		public List<SettingProgress> Progress = new List<VersionCleanUpJobSettings.SettingProgress>();

		/// <summary>
		/// Returns the tenant's entry and never null, creating the list or entry when missing and
		/// replacing a null SettingsIds with an empty array; a new entry is added to Progress, so
		/// it is saved with the rest.
		/// </summary>
		public SettingProgress GetForTenant(int tenantId)
		{
			if (Progress == null)
				Progress = new List<SettingProgress>();

			var forTenant = Progress.FirstOrDefault(t=>t.Tenant == tenantId);

			if (forTenant == null)
			{
				forTenant = new SettingProgress { Tenant=tenantId };
				Progress.Add(forTenant);
			}

			if (forTenant.SettingsIds == null)
			{
				forTenant.SettingsIds = new int[0];
			}

			return forTenant;
		}


		public class SettingProgress
		{
			public int [] SettingsIds;

			[XmlAttribute]
			public int Tenant;

			[XmlIgnore()]
			public DateTime? SettingsLastModified;

			/// <summary>
			/// The serializer uses this string instead of the nullable DateTime; a missing date
			/// gives a null string, which leaves the attribute out.
			/// </summary>
			[XmlAttribute("SettingsLastModified")]
			public string SettingsLastModifiedString
			{
				get
				{
					return FormatUtc(SettingsLastModified);
				}
				set
				{
					SettingsLastModified = ParseUtc(value);
				}
			}


			[XmlIgnore()]
			public DateTime? Continue;

			[XmlAttribute("Continue")]
			public string ContinueString
			{
				get
				{
					return FormatUtc(Continue);
				}
				set
				{
					Continue = ParseUtc(value);
				}
			}

			/// <summary>
			/// Empty or missing text means no date; any other text is parsed and returned as UTC.
			/// </summary>
			private static DateTime? ParseUtc(string value)
			{
				if (!string.IsNullOrEmpty(value))
				{
					return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
				}
				return null;
			}

			private static string FormatUtc(DateTime? value)
			{
				if (value.HasValue)
					return XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.Utc);
				else
					return null;
			}
		}
	}
}
