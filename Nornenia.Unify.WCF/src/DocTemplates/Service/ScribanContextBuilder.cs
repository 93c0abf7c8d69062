/*
 * Gathers the data a Scriban template can use and wraps it in a TemplateContext. Build adds
 * today's date, the document name and the user name. It then adds element fields, archived
 * document fields and fields parsed from file content, each group under its own prefix.
 * ConvertContext splits the dotted keys into nested dictionaries. Three helper functions are
 * registered next to the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nornenia.Unify.Common;
using inPoint.FileParsers;
using Scriban;
using inPoint.Utils;
using Nornenia.Unify.Common.TempFileManagers;
using Scriban.Runtime;
using StringComparer = System.StringComparer;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
	
	public class ScribanContextBuilder : IScribanContextBuilder
	{
		public TemplateContext Build
		(
			string content
			, string contentFilePath
			, string fileExt
			, string docName
			, string userName
			, HierarchyElement targetElement
			, ElementFormat targetElementFormat
			, HierarchyDocument archivedDocument
			, Action<string, string> addContext
		)
		{
			// Keys are lowercased and compared ignoring case, so Add throws when two sources
			// produce the same name, for example two field settings sharing one CommonName.
			var context = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
			Action<string, object> CaseInsensitiveContextAdd = (k, v) =>
			{
				context.Add(k.ToLower(), v);
				addContext?.Invoke(k.ToLower(), v.FormatValue());
			};
			#region Stan předmětu archivace
			CaseInsensitiveContextAdd(RenderConstants.DateToday, DateTime.Today);
			CaseInsensitiveContextAdd(RenderConstants.NameFromFileName, docName);
			CaseInsensitiveContextAdd(RenderConstants.UserName, userName);
			#endregion
			#region Věcná skupina
			// The format's ElementFieldViewSettings choose which fields of targetElement are read,
			// and each is stored under its CommonName.
			if (targetElementFormat != null)
			{
				foreach (var fieldSettings in targetElementFormat.ElementFieldViewSettings)
				{
					var key = fieldSettings.CommonName;
					var fieldValue = targetElement[fieldSettings.Field];
					CaseInsensitiveContextAdd(RenderConstants.PrefixSpisovkyField + key, fieldValue);
				}
			}
			#endregion
			#region Archivovaný dokument
			if (archivedDocument != null)
			{
				if (targetElementFormat != null)
				{
					foreach (var fieldSettings in targetElementFormat.DocumentFieldViewSettings)
					{
						var key = fieldSettings.CommonName;
						var fieldValue = archivedDocument[fieldSettings.Field];
						CaseInsensitiveContextAdd(RenderConstants.PrefixSpisovkaField + key, fieldValue);
					}
				}
			}
			#endregion
			#region Obsah souboru (pokud existuje)
			Dictionary<string, object> iiOnFile = null;
			// Inline content wins over contentFilePath. It is written to a temporary file with the
			// given extension so the parser can read it like any file, then deleted.
			if (!string.IsNullOrEmpty(content))
			{
				var volumeFilePath = GlobalTempFileManager.Instance.CreateFile($"input.{fileExt}");
				File.WriteAllText(volumeFilePath, content);
				iiOnFile = FileParser.ParseDocument(volumeFilePath, fileExt);
				File.Delete(volumeFilePath);
			}
			else if (File.Exists(contentFilePath))
			{
				iiOnFile = FileParser.ParseDocument(contentFilePath, fileExt);
			}
			// A null or empty parse result adds nothing.
			if (iiOnFile?.Any() == true)
			{
				foreach (var x in iiOnFile)
					CaseInsensitiveContextAdd(RenderConstants.PrefixFileContentField + x.Key, x.Value);
			}
			#endregion
			// Dotted keys become nested dictionaries, so the keys a.b and a.c end up as one
			// dictionary a that holds b and c.
			var context2 = ConvertContext(context);
			var scriptObject = new ScriptObject();
			scriptObject.Import(
				context2
			);
			scriptObject.Import(RenderConstants.ExtDateToString, (Func<object, string, string>)ToStringAndDefault);
			scriptObject.Import(RenderConstants.ExtDateAddDays, (Func<object, double, object>)AddDays);
			scriptObject.Import(RenderConstants.ExtFormatField, (Func<object, string, object>)((v, f) => GetPropertyValueOrNull(v, f, context2)));
			var templateContext = new TemplateContext();
			// The imported object becomes the global scope, so template names resolve against the
			// converted data and the three functions.
			templateContext.PushGlobal(scriptObject);
			return templateContext;
		}

		#region Context mapping
		private Dictionary<string, object> ConvertContext(Dictionary<string, object> context)
		{
			var scopeToDirHierarchy = CreateDictionary();
			foreach (var kvp in context)
			{
				var parts = kvp.Key.Split('.');
				AddPart(scopeToDirHierarchy, parts, kvp.Value);
			}
			// These three prefix scopes exist even when no field was collected for them. TrimEnd
			// removes the trailing dot to get the scope name.
			EnsureDictionaryExists(scopeToDirHierarchy, RenderConstants.PrefixFileContentField.TrimEnd('.'));
			EnsureDictionaryExists(scopeToDirHierarchy, RenderConstants.PrefixSpisovkaField.TrimEnd('.'));
			EnsureDictionaryExists(scopeToDirHierarchy, RenderConstants.PrefixSpisovkyField.TrimEnd('.'));
			return scopeToDirHierarchy;
		}

		private void AddPart(Dictionary<string, object> scopeToDirHierarchy, string[] parts, object value, string[] path = null)
		{
			if (!parts.Any())
				return;
			var part = parts.FirstOrDefault();
			var parts2 = parts.Skip(1).ToArray();
			path = (path ?? new string[0]).Concat(new[] { part }).ToArray();
			// An existing entry can only be descended into. A non-dictionary on the way, or any
			// existing entry at the last part, throws, so one key can't be both a value and a
			// scope.
			if (scopeToDirHierarchy.TryGetValue(part, out var val))
			{
				if (parts2.Any())
				{
					if (val is Dictionary<string, object> dictionary)
						AddPart(dictionary, parts2, value, path);
					else
						throw new InvalidOperationException($"Nelze vytvořit hodnotu s klíčem '{path.JoinNotNull(".")}', podsloby '{val.FormatValue()}' již existuj u jiné hodnoty '{value.FormatValue()}'");
				}
				else
				{
					throw new InvalidOperationException($"Nelze vytvořit hodnotu s klíčem '{path.JoinNotNull(".")}', podsloby '{val.FormatValue()}' již existuj u jiné hodnoty '{value.FormatValue()}'");
				}
			}
			else
			{
				if (parts2.Any())
				{
					var newDict = CreateDictionary();
					AddPart(newDict, parts2, value, path);
					scopeToDirHierarchy.Add(part, newDict);
				}
				else
				{
					scopeToDirHierarchy.Add(part, value);
				}
			}
		}

		private void EnsureDictionaryExists(Dictionary<string, object> scopeToDirHierarchy, string part)
		{
			if (!scopeToDirHierarchy.ContainsKey(part))
			{
				scopeToDirHierarchy.Add(part, CreateDictionary());
			}
		}

		private static Dictionary<string, object> CreateDictionary()
		{
			return new Dictionary<string, object>(System.StringComparer.InvariantCultureIgnoreCase);
		}
		#endregion

		#region Functions
		/// <summary>
		/// The second argument is passed as the format string to IFormattable.ToString with a null
		/// provider, so the current culture applies. Null stays null, and types that are not
		/// IFormattable throw.
		/// </summary>
		private string ToStringAndDefault(object value, string defaultValue)
		{
			if (value == null)
				return null;
			if (value is IFormattable d)
				return d.ToString(defaultValue, null);
			throw new InvalidOperationException($"Nelze převést hodnotu {value.FormatValue()} typu '{value.GetType()}' na řetězec pomocí masky '{defaultValue.FormatValue()}'");
		}

		/// <summary>
		/// Fractional days are allowed: 1.5 added to a DateTime at midnight gives noon of the next
		/// day. Null stays null.
		/// </summary>
		private object AddDays(object value, double days)
		{
			if (value == null)
				return null;
			if (value is DateTime d)
				return d.AddDays(days);
			if (value is DateTimeOffset d2)
				return d2.AddDays(days);
			throw new InvalidOperationException($"Hodnotu {value.FormatValue()} typu '{value.GetType()}' nelze převést na typ, j ejž je možné mu přidat nějaký počet dní");
		}

		/// <summary>
		/// Returns its input unchanged; the field name and context don't affect the result.
		/// </summary>
		object GetPropertyValueOrNull(object value, string fieldCommonName, Dictionary<string, object> extraContext)
		{
			if (value == null)
				return null;
			return value;
		}
		#endregion
	}

}
