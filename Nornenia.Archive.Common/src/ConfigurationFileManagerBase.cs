/*
 * Reads key/value settings from Hashtable-backed sections of the application configuration file
 * and caches each section on first use. Lazy wrapper objects for string, int and bool settings
 * read from the NorneniaSettings section on first access and keep the result. Static properties
 * expose the conversion service addresses and the log4net config path through these wrappers. The
 * static constructor reads the log4net path first and, if it is set, configures logging from that
 * file. Further static properties probe each converter web service once, cache whether it
 * answered, and store the extensions it reports; ReloadSettings rereads cached sections and pushes
 * new values into the static string settings by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Nornenia.PDF;

using Nornenia.Thumbnail.Converter;

using Nornenia.TIF;
using Nornenia.OCR;


using System.Reflection;

namespace Nornenia.Archive.Common
{
	/// <summary>
	/// This is a base class for any other classes that need easy access to the settings in the app.config file.
	/// It will make use of a custom Hashtable as set up in the app.config file in the &lt;configSections&gt; part.
	/// </summary>
	public class ConfigurationFileManagerBase
	{
		protected static readonly log4net.ILog log = log4net.LogManager.GetLogger("Log4NetSettings");

		#region private vars

		/// <summary>
		/// Maps a section name to its Hashtable. A missing section is stored as null, so it is not
		/// looked up again until ReloadSettings.
		/// </summary>
		private static Dictionary<string, Hashtable> sectionSettings = new Dictionary<string, Hashtable>();

		/// <summary>
		/// Three-state probe results: null means not yet checked. Once the matching property sets
		/// true or false, that result is kept for the life of the process.
		/// </summary>
		private static bool? pdfConverterWsExists = null;
		private static bool? tiffConverterWsExists = null;
		private static bool? ocrConverterWsExists = null;
		private static bool? thumbnailConverterWsExists = null;

		/// <summary>
		/// Extensions reported by each converter service. Each list is filled only when its probe
		/// succeeds and is null otherwise.
		/// </summary>
		private static List<string> pdfConverterExtensions = null;
		private static List<string> tifConverterExtensions = null;
		private static List<string> ocrConverterExtensions = null;
		private static List<string> thumbnailConverterExtensions = null;

		#endregion

		#region Nornenia configurablestrings class

		/// <summary>
		/// This setting is read lazily from the NorneniaSettings section on the first get. If a
		/// default was given, it is used when the key is absent or the lookup throws. Without a
		/// default, a lookup failure propagates to the caller.
		/// </summary>
		protected class NorneniaConfigString
		{
			/// <summary>
			/// Callback signature for OnValueSet; it receives the loaded value and the setting
			/// object that loaded it.
			/// </summary>
			public delegate void StringDelegate(string value, NorneniaConfigString sender);

			private StringDelegate OnStringDelegate;
			private string configField;
			private string defaultValue;
			private bool valueSet;
			private string value;

			public event StringDelegate OnValueSet
			{
				add { OnStringDelegate += value; }
				remove { OnStringDelegate -= value; }
			}
			public NorneniaConfigString(string configName)
				: this(configName, null)
			{
			}
			public NorneniaConfigString(string configName, string defaultString)
				: this(configName, defaultString, null)
			{
			}
			/// <summary>
			/// A non-null onValueSet is subscribed before any read, so it sees the very first
			/// loaded value.
			/// </summary>
			public NorneniaConfigString(string configName, string defaultString, StringDelegate onValueSet)
			{
				this.configField = configName;
				this.defaultValue = defaultString;
				this.value = null;
				this.valueSet = false;
				if (onValueSet != null)
					OnValueSet += new StringDelegate(onValueSet);
			}
			public string Value
			{
				get
				{
					// Only fill figure it out once
					if (!this.valueSet)
					{
						// With a null default the single-argument lookup is used, so an absent key
						// or section yields null, and exceptions from reading the section
						// propagate to the caller.
						if (defaultValue == null)
						{
							value = GetNorneniaSetting(configField);
							log.Debug("Configuration Set NORNENIA Value: " + this.Name + "=" + value);
						}
						else
						{
							value = GetNorneniaSetting(configField, defaultValue);
							log.Debug("Configuration Set NORNENIA Value: " + this.Name + "=" + value);
						}
						// invoke the changed event
						if (this.OnStringDelegate != null)
							OnStringDelegate(value, this);

						this.valueSet = true;
					}
					return this.value;
				}
				// Assigning marks the value as loaded, so later gets return it without reading
				// configuration or raising OnValueSet.
				set
				{
					this.value = value;
					this.valueSet = true;
				}
			}

			public string Name
			{
				get
				{
					return this.configField;
				}
			}

			public override string ToString()
			{
				// Reads the backing field rather than Value, so it never triggers a load; before
				// the first get it shows <<NULL>>.
				return Name + ": " + (string.IsNullOrEmpty(this.value) ? "<<NULL>>" : this.value);
			}

		}
		/// <summary>
		/// An integer variant of the Nornenia Config String
		/// </summary>
		protected class NorneniaConfigInt
		{
			private string configField;
			private string defaultValue;
			private bool valueSet;
			private int value;

			public NorneniaConfigInt(string configName)
			{
				this.configField = configName;
				this.defaultValue = null;
				this.valueSet = false;
			}
			/// <summary>
			/// The default is kept as text so that both branches go through the same string lookup
			/// and conversion.
			/// </summary>
			public NorneniaConfigInt(string configName, int defaultInt)
			{
				this.configField = configName;
				this.defaultValue = defaultInt.ToString();
				this.valueSet = false;
			}
			public int Value
			{
				get
				{
					// Only fill figure it out once
					if (!this.valueSet)
					{
						// Without a default, an absent key gives null, which Convert.ToInt32 turns
						// into 0. A non-numeric value throws FormatException and leaves valueSet
						// false, so it is retried on the next get.
						if (defaultValue == null)
							value = Convert.ToInt32(GetNorneniaSetting(configField));
						else
							value = Convert.ToInt32(GetNorneniaSetting(configField, defaultValue));
						this.valueSet = true;
					}
					return this.value;
				}
				set
				{
					this.value = value;
					this.valueSet = true;
				}
			}

		}
		/// <summary>
		/// An boolean variant of the Nornenia Config String
		/// </summary>
		protected class NorneniaConfigBool
		{
			private string configField;
			private bool defaultValue;
			private bool valueSet;
			private bool value;

			public NorneniaConfigBool(string configName, bool defaultValue)
			{
				this.configField = configName;
				this.defaultValue = defaultValue;
			}
			public bool Value
			{
				get
				{
					// Only fill figure it out once
					if (!this.valueSet)
					{
						// The default is passed as bool.ToString(), that is "True" or "False",
						// which the comparison below reads back correctly.
						string sValue = ConfigurationFileManagerBase.GetNorneniaSetting(configField, defaultValue.ToString());
						// Only true, yes or 1 in any letter case count as true; any other text,
						// such as "on" or "False", gives false.
						this.value = (sValue.Equals("true", StringComparison.CurrentCultureIgnoreCase)
							|| sValue.Equals("yes", StringComparison.CurrentCultureIgnoreCase)
							|| sValue.Equals("1", StringComparison.CurrentCultureIgnoreCase));
						this.valueSet = true;
					}
					return this.value;
				}
				set
				{
					this.value = value;
					this.valueSet = true;
				}
			}
		}

		#endregion

		#region Nornenia static configurable objects

		/// <summary>
		/// Service address settings with built-in defaults; each one is read on the first access of
		/// its public getter.
		/// </summary>
		private static NorneniaConfigString norneniaConversionServiceWS = new NorneniaConfigString("NorneniaConversionServiceWS", "http://conversion-server.example:88/NorneniaConversionService/VirtualService/WebService.asmx");
		private static NorneniaConfigString norneniaTIFFConverterWS = new NorneniaConfigString("NorneniaTIFFConverterWS", "http://conversion-server.example:88/Nornenia.TIF.Converter/VirtualService/WebService.asmx");
		private static NorneniaConfigString norneniaOCRConverterWS = new NorneniaConfigString("NorneniaOCRConverterWS", "http://conversion-server.example:88/Nornenia.OCR.Converter/VirtualService/WebService.asmx");
		private static NorneniaConfigString norneniaThumbnailConverterWS = new NorneniaConfigString("NorneniaThumbnailConverterWS", "http://conversion-server.example:88/Nornenia.Thumbnail.Converter/VirtualService/WebService.asmx");

		/// <summary>
		/// With an empty default, logging is left unconfigured when the key is absent. The
		/// OnCheckFileAndPath callback rejects a non-empty path to a file that does not exist.
		/// </summary>
		private static NorneniaConfigString log4NetConfigFile = new NorneniaConfigString("NorneniaLog4NetConfigFile", @"", OnCheckFileAndPath);

		#endregion

		/// <summary>
		/// Static field initializers run before this body, so the setting objects already exist
		/// here. An exception from the file check escapes this constructor and surfaces as
		/// TypeInitializationException on first use of the class.
		/// </summary>
		static ConfigurationFileManagerBase()
		{
			if (!string.IsNullOrEmpty(Log4NetConfigFile))
				log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(Log4NetConfigFile));
		}

		public ConfigurationFileManagerBase()
		{
		}

		#region read and write from the config files
		private static string GetNorneniaSetting(string key)
		{
			return GetSectionSetting("NorneniaSettings", key);
		}

		/// <summary>
		/// An absent key and any exception from the lookup both return the default; for example, a
		/// missing NorneniaSettings section gives the default here.
		/// </summary>
		private static string GetNorneniaSetting(string key, string defaultvalue)
		{
			try
			{
				string value = GetNorneniaSetting(key);
				if (value != null)
					return value;
				else
					return defaultvalue;
			}
			catch
			{
				return defaultvalue;
			}
		}

		/// <summary>
		/// The section must be a Hashtable, since any other section type makes the cast throw
		/// InvalidCastException. Found values are returned through ToString.
		/// </summary>
		public static string GetSectionSetting(string sectionName, string key)
		{
			// one time only per section
			if (!sectionSettings.ContainsKey(sectionName))
				sectionSettings.Add(sectionName, (Hashtable)ConfigurationManager.GetSection(sectionName));

			// A null entry means the section is absent from the file, so every key in it reads as
			// null.
			if (sectionSettings[sectionName] != null && sectionSettings[sectionName].ContainsKey(key))
				return sectionSettings[sectionName][key].ToString();

			return null;
		}

		public static string GetSectionSetting(string sectionName, string key, string defaultvalue)
		{
			string returnVal = GetSectionSetting(sectionName, key);
			if (returnVal != null)
				return returnVal;

			return defaultvalue;
		}

		/// <summary>
		/// For mandatory settings: an absent key or section throws ApplicationException naming
		/// both.
		/// </summary>
		public static string GetSectionSettingChecked(string sectionName, string key)
		{
			string returnVal = GetSectionSetting(sectionName, key);
			if (returnVal == null)
			{
				throw new ApplicationException("The following key for the following section cannot be found; " + key + " in " + sectionName);
			}

			return returnVal;
		}

		#endregion

		/// <summary>
		/// This rereads only the sections that have already been cached. Afterwards, every static
		/// string setting is overwritten with its configured value, with no callback. A key
		/// that is no longer present therefore falls back to its default, or null if it has none.
		/// </summary>
		public static void ReloadSettings()
		{
			// The keys are copied first because assigning into sectionSettings while looping over
			// its Keys would invalidate the enumerator.
			string[] keys = new string[sectionSettings.Keys.Count];
			sectionSettings.Keys.CopyTo(keys, 0);
			foreach (string key in keys)
			{
				sectionSettings[key] = (Hashtable)ConfigurationManager.GetSection(key);
			}

			// reload static variables
			foreach (MemberInfo mb in
				typeof(ConfigurationFileManagerBase).GetMembers(BindingFlags.NonPublic | BindingFlags.Static))
			{
				if (mb.MemberType == MemberTypes.Field)
				{
					FieldInfo fi = (FieldInfo)mb;
					// Field types are matched by their simple Name.
					if (fi.FieldType.Name == (typeof(NorneniaConfigBool)).Name)
					{
						NorneniaConfigBool entry = (NorneniaConfigBool)fi.GetValue(null);
					}
					if (fi.FieldType.Name == (typeof(NorneniaConfigInt)).Name)
					{
						NorneniaConfigInt entry = (NorneniaConfigInt)fi.GetValue(null);
					}
					if (fi.FieldType.Name == (typeof(NorneniaConfigString)).Name)
					{
						NorneniaConfigString entry = (NorneniaConfigString)fi.GetValue(null);
						// The private default is read through reflection so that the same fallback
						// rule as the getter applies.
						string entryDefault = (string)typeof(NorneniaConfigString)
							.GetField("defaultValue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(entry);
						// Assigning through the setter marks the entry as loaded, so its next get
						// returns this value without a fresh lookup.
						entry.Value = entryDefault == null ? GetNorneniaSetting(entry.Name) : GetNorneniaSetting(entry.Name, entryDefault);
						fi.SetValue(null, entry);
					}
				}
			}
		}

		/// <summary>
		/// OnValueSet handler for the log4net path. An empty value is accepted; a non-empty path
		/// must name an existing file, otherwise ConfigurationErrorsException is thrown with the
		/// setting name and path.
		/// </summary>
		private static void OnCheckFileAndPath(string value, NorneniaConfigString sender)
		{
			// if there's a value and no file
			if (!string.IsNullOrEmpty(value) && !File.Exists(value))
				throw new ConfigurationErrorsException(
				   string.Format("The file '{1}' could not be found as configured in the NorneniaSettings section of the app.config ({0}).", sender.Name, value)
				);
		}

		#region WS checks

		public static bool PdfConverterWsExists
		{
			get
			{
				if (!pdfConverterWsExists.HasValue)
				{
					try
					{
						// Set to false before the call, so any failure below, or an empty address,
						// caches false and the service is never probed again.
						pdfConverterWsExists = false;
						// Check if a WS can be found
                        if (false == string.IsNullOrEmpty(NorneniaConversionServiceWS))
                        {
                            Nornenia.PDF.Converter.WebService ws = new Nornenia.PDF.Converter.WebService();
                        ws.UseDefaultCredentials = true;
                        ws.Url = NorneniaConversionServiceWS;
                        // Fetching the extension list doubles as the reachability test: the flag
                        // becomes true only after this call returns.
                        pdfConverterExtensions = new List<string>(ws.GetConvertibleExtensions());
                        pdfConverterWsExists = true;
                    }
					}
					catch (Exception)
					{   // Probably a WS not found exception, therefore no conversion service present
					}
				}
				return pdfConverterWsExists.Value;
			}
		}
		public static bool TiffConverterWsExists
		{
			get
			{
				if (!tiffConverterWsExists.HasValue)
				{
					try
					{
						// Same one-time probe as PdfConverterWsExists, but a failure is logged
						// with the address before false is kept.
						tiffConverterWsExists = false;

                        // Check if a WS can be found
                        if (false == string.IsNullOrEmpty(NorneniaTIFFConverterWS))
                        {
                            Nornenia.TIF.Converter.WebService ws = new Nornenia.TIF.Converter.WebService();
                            ws.UseDefaultCredentials = true;
                            ws.Url = NorneniaTIFFConverterWS;
                            tifConverterExtensions = new List<string>(ws.GetConvertibleExtensions());
                            tiffConverterWsExists = true;
                        }
                    }
					catch (Exception e)
					{
                        log.Error($"While connecting to {NorneniaTIFFConverterWS}", e);
                    }
				}
				return tiffConverterWsExists.Value;
			}
		}
		public static bool OcrConverterWsExists
		{
			get
			{
				if (!ocrConverterWsExists.HasValue)
				{
					try
					{
						ocrConverterWsExists = false;
						// Check if a WS can be found
                        if (false == string.IsNullOrEmpty(NorneniaOCRConverterWS))
                        {
                            Nornenia.OCR.Converter.WebService ws = new Nornenia.OCR.Converter.WebService();
                            ws.UseDefaultCredentials = true;
                            ws.Url = NorneniaOCRConverterWS;
                            ocrConverterExtensions = new List<string>(ws.GetConvertibleExtensions());
                            ocrConverterWsExists = true;
                        }
                    }
					catch (Exception e)
					{
                        log.Error($"While connecting to {NorneniaOCRConverterWS}", e);
                    }
                }
				return ocrConverterWsExists.Value;
			}
		}
		public static bool ThumbnailConverterWsExists
		{
			get
			{
				if (!thumbnailConverterWsExists.HasValue)
				{
					try
					{
						thumbnailConverterWsExists = false;
                        // Check if a WS can be found
                        if (false == string.IsNullOrEmpty(NorneniaThumbnailConverterWS))
                        {
                            Nornenia.Thumbnail.Converter.WebService ws = new Nornenia.Thumbnail.Converter.WebService();
                            ws.UseDefaultCredentials = true;
                            ws.Url = NorneniaThumbnailConverterWS;
                            thumbnailConverterExtensions = new List<string>(ws.GetConvertibleExtensions());
                            thumbnailConverterWsExists = true;
                        }
                    }
					catch (Exception e)
					{
                        log.Error($"While connecting to {NorneniaThumbnailConverterWS}", e);
                    }
                }
				return thumbnailConverterWsExists.Value;
			}
		}
		#endregion

		#region Nornenia static configurable object getters

		/// <summary>
		/// Public getters over the lazy settings; the first read of each one performs the
		/// configuration lookup.
		/// </summary>
		public static string NorneniaConversionServiceWS
		{
			get { return norneniaConversionServiceWS.Value; }
		}

		public static string NorneniaTIFFConverterWS
		{
			get { return norneniaTIFFConverterWS.Value; }
		}

		public static string NorneniaOCRConverterWS
		{
			get { return norneniaOCRConverterWS.Value; }
		}

		public static string NorneniaThumbnailConverterWS
		{
			get { return norneniaThumbnailConverterWS.Value; }
		}

		public static string Log4NetConfigFile
		{
			get { return log4NetConfigFile.Value; }
		}
		#endregion
	}
}
