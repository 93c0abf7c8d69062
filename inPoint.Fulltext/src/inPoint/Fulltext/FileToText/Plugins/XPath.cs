/*
 * Extracts body text from XML files by running configured XPath test/read pairs against the parsed
 * document. Init turns the arguments into namespace prefixes and an ordered list of XPathExtract
 * objects. Extract walks that list until the first test matches, and that pair's read expression
 * supplies the body. Read results go into text buffers keyed by media type: raw node text, or, in
 * Base64 mode, a decoded MIME-style part with its transfer encoding undone. GetResult then picks
 * one buffer and turns HTML into plain text through HtmlToPlain. Init must run before Extract,
 * because Extract iterates the list that Init builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using inPoint.Fulltext.API.FileToText;

namespace inPoint.Fulltext.FileToText.Plugins
{
	/// <summary>
	/// Plugin to extract the data of XML files.
	/// </summary>
	public class XPath : IFileToText
	{
		/// <summary>
		/// Ordered by argument key in Init; the first entry whose check matches a document wins, so
		/// more specific tests must sort earlier.
		/// </summary>
		private List<XPathExtract> extractList;

		/// <summary>
		/// Gets the default value arguments for each XML which can be processed by the Notes Plugin.
		/// </summary>
		public static Dictionary<string, string> DefaultNotesArguments => new()
		{
			["Namespace_1"] = "def=http://www.lotus.com/dxl",
			["Test_1"] = "((/def:document/@form='Memo') or (/def:document/@form='Reply') or (/def:document/@form='Appointment')) and (/def:document/def:item[@name='Body']/def:rawitemdata/@type='19')",
			["Read_1"] = "Base64:/def:document/def:item[@name='Body']/def:rawitemdata[@type='19']//text()",
			["Test_2"] = "(/def:document/@form='Memo') or (/def:document/@form='Reply') or (/def:document/@form='Appointment')",
			["Read_2"] = "/def:document/def:item[@name='Body']/def:richtext//def:par/def:run/text() | /def:document/def:item[@name='Body']/def:richtext/def:par/text()",
			["Test_3"] = "(/def:document/@form='Appointment')",
			["Read_3"] = "/def:document/def:item[@name='Body']/def:richtext//text()",
			["Test_4"] = "",
			["Read_4"] = "//*/text()",
		};

		/// <summary>
		/// Extract the text content of the file defined by <paramref name="filePath"/> and
		/// return it with extracted properties.
		/// </summary>
		/// <param name="filePath">An absolute path to the document which should be processed.</param>
		/// <returns>The extracted data.</returns>
		public ExtractInfo Extract(string filePath, List<string> supportedExtensions)
		{
			// Turns off external resolution and DTD processing; with CheckCharacters off, the
			// reader tolerates characters XML does not allow instead of failing.
			var settings = new XmlReaderSettings()
			{
				XmlResolver = null,
				ValidationType = ValidationType.None,
				CheckCharacters = false,
				DtdProcessing = DtdProcessing.Ignore,
			};

			using (var reader = XmlReader.Create(filePath, settings))
			{
				// The whole document is loaded into memory so that several XPath expressions can
				// be evaluated against it from the root.
				var doc = new XPathDocument(reader);
				var nav = doc.CreateNavigator();

				// Stays null if no test matches, so the returned Body is then null rather than
				// empty.
				string body = null;
				foreach (var extract in extractList)
				{
					if (extract.Check(nav))
					{
						body = extract.Evaluate(nav);
						break;
					}
				}
				return new ExtractInfo()
				{
					Body = body,
				};
			}
		}

		/// <summary>
		/// Called just after the instance of this object was created.
		/// Please see the general description of the class <see cref="IFileToText"/> for further details.
		/// </summary>
		/// <param name="arguments">The arguments for this plugin.</param>
		public void Init(IDictionary<string, string> arguments)
		{
			if (arguments is not null)
			{
				var xmlResolve = new XmlResolve();
				foreach (var pair in arguments)
				{
					if (pair.Key.StartsWith("Namespace", StringComparison.InvariantCultureIgnoreCase))
					{
						// Splits at the first '=' only, so a value like p=urn:a=b yields prefix p
						// and URI urn:a=b.
						var lastIndex = pair.Value.IndexOf('=');
						xmlResolve.Add(pair.Value.Substring(0, lastIndex), pair.Value.Substring(lastIndex + 1));
					}
				}
				var xpathList = new List<XPathExtract>();
				// Unlike the Namespace match, this prefix check is case-sensitive, and keys are
				// ordered as strings, so Test_10 sorts before Test_2.
				var tests = from k in arguments.Keys where k.StartsWith("Test") orderby k select k;
				
				foreach (var test in tests)
				{
					// Each Test key must have a Read key with the same suffix, e.g. Test_3 pairs
					// with Read_3.
					var reader = test.Replace("Test", "Read");
					var checkStr = arguments[test];
					var extractStr = arguments[reader];
					var base64 = false;
					if (extractStr.StartsWith("Base64:"))
					{
						extractStr = extractStr.Substring("Base64:".Length);
						base64 = true;
					}

					var xpath = new XPathExtract(xmlResolve, checkStr, extractStr)
					{
						Base64Decode = base64,
					};
					xpathList.Add(xpath);
				}
				this.extractList = xpathList;
			}
		}

		public void Shutdown()
		{
		}

		/// <summary>
		/// Holds one compiled test/read pair; Check decides whether the pair applies to a document,
		/// and Evaluate produces its text.
		/// </summary>
		class XPathExtract
		{
			const string TextPlain = "text/plain";
			const string TextHtml = "text/html";
			const string Default = "";

			XPathExpression check;
			XPathExpression extract;

			public XPathExtract(IXmlNamespaceResolver xmlResolve, string checkStr, string extractStr)
			{
				// A null or empty test compiles to nothing, and Check then accepts every document.
				if (string.IsNullOrEmpty(checkStr))
					check = null;
				else
					check = XPathExpression.Compile(checkStr, xmlResolve);

				// Compiled against the shared resolver so that prefixes such as def: in the
				// expression resolve to the configured URIs.
				extract = XPathExpression.Compile(extractStr, xmlResolve);
			}

			public string CheckStr => check?.Expression;

			public string ExtractStr => extract?.Expression;

			public bool Base64Decode { get; set; }

			public override string ToString()
			{
				return $"XPathExtract: {CheckStr} => {ExtractStr}";
			}

			/// <summary>
			/// A node-set result counts as true when it holds at least one node; boolean, number or
			/// string results go through Convert.ToBoolean, so a number is true when non-zero.
			/// </summary>
			public bool Check(XPathNavigator navigator)
			{
				if (check == null)
					return true;

				var checkResult = navigator.Evaluate(check);
				if (checkResult is XPathNodeIterator nodes)
					return nodes.MoveNext();
				return Convert.ToBoolean(checkResult);
			}

			/// <summary>
			/// Static, so all pairs share one set of compiled regular expressions.
			/// </summary>
			static HtmlToPlain htmlToPlain = new();

			/// <summary>
			/// Evaluation fills a list of per-media-type buffers, and GetResult then picks one of
			/// them.
			/// </summary>
			public string Evaluate(XPathNavigator navigator)
			{
				var wNode = navigator.Evaluate(extract);
				var textResult = new List<Result>();
				JoinXPath(wNode, textResult);
				return GetResult(textResult);
			}

			class Result
			{
				public string Type;
				public StringBuilder Text;
			}

			/// <summary>
			/// Returns the buffer for a type, creating it on first use, so every item of the same
			/// type appends to one builder and the list keeps first-seen order.
			/// </summary>
			StringBuilder GetForType(List<Result> textResult, string type)
			{
				var result = textResult.Find(x => x.Type == type);
				if (result == null)
				{
					result = new Result()
					{
						Text = new StringBuilder(),
						Type = type,
					};
					textResult.Add(result);
				}
				return result.Text;
			}

			/// <summary>
			/// A missing charset falls back to UTF-8. A name like cp1252 is turned into code page
			/// number 1252; any other name is passed to Encoding.GetEncoding as it is.
			/// </summary>
			Encoding GetEncoderForCharset(ContentType ct)
			{
				if (ct == null || string.IsNullOrEmpty(ct.CharSet))
					return Encoding.UTF8;
				if (ct.CharSet.StartsWith("cp", StringComparison.InvariantCultureIgnoreCase))
				{
					var value = ct.CharSet.Substring(2);
					if (int.TryParse(value, out var cp))
						return Encoding.GetEncoding(cp);
				}
				return Encoding.GetEncoding(ct.CharSet);
			}

			/// <summary>
			/// Picks one buffer by priority: non-empty text/plain, then text/html converted by
			/// HtmlToPlain, then untyped node text, then whichever buffer came first; if all are
			/// empty it returns an empty string. A part set holding both plain and HTML text
			/// therefore returns only the plain text.
			/// </summary>
			string GetResult(List<Result> textResult)
			{
				var result = textResult.Find(x => x.Type == TextPlain);
				if (result != null && result.Text.Length > 0)
					return result.Text.ToString();

				result = textResult.Find(x => x.Type == TextHtml);
				if (result != null && result.Text.Length > 0)
					return htmlToPlain.StripHTML(result.Text);

				result = textResult.Find(x => x.Type == Default);
				if (result != null && result.Text.Length > 0)
					return result.Text.ToString();

				result = textResult.FirstOrDefault();
				if (result != null && result.Text.Length > 0)
					return result.Text.ToString();

				return string.Empty;
			}

			/// <summary>
			/// Scans data from position for length bytes looking for pattern, and returns 0 when it
			/// is not found; the caller treats 0 as no match.
			/// </summary>
			int FindPattern(byte[] data, int position, int length, byte[] pattern)
			{
				var matchIndex = 0;
				var toIndex = position + length;
				for (var i = position; i < toIndex; i++)
				{
					if (data[i] == pattern[matchIndex])
					{
						matchIndex++;
						if (matchIndex >= pattern.Length)
							return i - pattern.Length;
					}
					else
					{
						matchIndex = 0;
					}
				}
				return 0;
			}

			/// <summary>
			/// Node-sets are walked recursively, and each node's string value is handled as one
			/// item; without Base64Decode, every item becomes one line in the untyped buffer.
			/// </summary>
			void JoinXPath(object obj, List<Result> textResult)
			{
				if (obj == null)
				{
					return;
				}
				else if (obj is XPathNodeIterator iterator)
				{
					foreach (var item in iterator)
					{
						JoinXPath(item, textResult);
					}
				}
				else
				{
					string content = obj.ToString();
					if (Base64Decode)
					{
						// Bytes before this offset are never read as header or body; both the
						// stream and FindPattern start here.
						var headerLength = 20;
						var headerTail = Encoding.ASCII.GetBytes("\r\n\r\n");

						byte[] data = Convert.FromBase64String(content);

						using var ms = new MemoryStream(data, headerLength, data.Length - headerLength, false);

						/* Find End of Header */
						var sr = new StreamReader(ms, Encoding.UTF8, false, 1);
						// One leading blank line is tolerated before the header lines; the first
						// blank line after them ends the header.
						var line = sr.ReadLine();
						if (string.IsNullOrEmpty(line))
							line = sr.ReadLine();
						string transferEncoder = null;
						string transferType = null;
						while (!string.IsNullOrEmpty(line))
						{
							var keyTransfer = "Content-Transfer-Encoding:";
							var keyType = "Content-Type:";
							if (line.StartsWith(keyTransfer))
							{
								line = line.Substring(keyTransfer.Length).Trim();
								transferEncoder = line.Split(';')[0]; // Some mails may be incorrect: Content-Transfer-Encoding: 7bit; charset=gb2312
							}
							if (line.StartsWith(keyType))
							{
								line = line.Substring(keyType.Length).Trim();
								transferType = line;
							}
							line = sr.ReadLine();
						}
						// Without a Content-Type header the item contributes nothing.
						if (!string.IsNullOrEmpty(transferType))
						{
							// The reader has buffered past the header, so its position cannot be
							// used; the body start is found on the raw bytes instead, trying CRLF
							// CRLF first and then a bare LF LF with a two-byte tail.
							sr.DiscardBufferedData();
							var pos = FindPattern(data, headerLength, data.Length - headerLength, headerTail);
							var tailLength = headerTail.Length;
							if (pos == 0)
							{
								tailLength = 2;
								pos = FindPattern(data, headerLength, data.Length - headerLength, Encoding.ASCII.GetBytes("\n\n"));
							}
							// Turns the array index from FindPattern into a stream offset:
							// (match-1)+4-20+1 = match-16 for a CRLF tail, which is the index of the first body
							// byte, match+4, minus the 20 skipped bytes. Without any tail the body is empty.
							ms.Position = pos == 0 ? ms.Length : pos + tailLength - headerLength + 1;
							var ct = new ContentType(transferType);
							// Only text/plain and text/html parts are kept; other media types are
							// dropped.
							if (ct.MediaType == TextPlain || ct.MediaType == TextHtml)
							{
								var sb = GetForType(textResult, ct.MediaType);
								var encoding = GetEncoderForCharset(ct);
								using var msr = new StreamReader(ms, encoding);
								// A base64 body is decoded to bytes and then to text with the
								// part's charset; the encoding names are compared exactly and
								// case-sensitively.
								if (transferEncoder == "base64")
								{
									content = msr.ReadToEnd();
									var bytes = Convert.FromBase64String(content);
									var value = encoding.GetString(bytes);
									sb.Append(value);
								}
								else if ("quoted-printable" == transferEncoder)
								{
									ReadQuotedPrintable(msr, sb);
								}
								else
								{
									var value = msr.ReadToEnd();
									sb.Append(value);
								}
								// A line break separates successive parts appended to the same
								// buffer.
								sb.AppendLine();
							}
						}
					}
					else
					{
						// Each node value ends with a line break, so text nodes a and b give a and
						// b on separate lines.
						GetForType(textResult, Default).AppendLine(content);
					}
				}
			}

			/// <summary>
			/// "=" followed by CRLF is a soft line break and is removed. Any other "=XY" gives the
			/// byte 0xXY; consecutive bytes are decoded together with the reader's encoding.
			/// </summary>
			static void ReadQuotedPrintable(StreamReader source, StringBuilder sbTarget)
			{
				// Decoded bytes are held until a literal character arrives, so a multi-byte
				// sequence such as =C3=A4 under UTF-8 becomes the single character ä.
				var pending = new List<byte>();
				for (var rb = source.Read(); rb != -1; rb = source.Read())
				{
					if (rb == '=')
					{
						var hex = new char[2];
						source.Read(hex, 0, 2);
						// A soft line break adds nothing; any other two characters are parsed as a
						// hex byte.
						if (hex[0] != '\r' || hex[1] != '\n')
						{
							pending.Add(Convert.ToByte(new string(hex), 16));
						}
					}
					else
					{
						FlushBytes(source, pending, sbTarget);
						sbTarget.Append((char)rb);
					}
				}
				FlushBytes(source, pending, sbTarget);
			}

			private static void FlushBytes(StreamReader source, List<byte> pending, StringBuilder sbTarget)
			{
				if (pending.Count == 0)
					return;
				sbTarget.Append(source.CurrentEncoding.GetString(pending.ToArray()));
				pending.Clear();
			}
		}

		/// <summary>
		/// Maps the configured prefixes to URIs for the compiled XPath expressions; Add uses
		/// Dictionary.Add, so a duplicate prefix throws.
		/// </summary>
		class XmlResolve : IXmlNamespaceResolver
		{
			public void Add(string prefix, string uri)
			{
				namespaces.Add(prefix, uri);
			}

			IDictionary<string, string> namespaces = new Dictionary<string, string>();

			public IDictionary<string, string> GetNamespacesInScope(XmlNamespaceScope scope)
			{
				return namespaces;
			}

			/// <summary>
			/// An unknown prefix yields null.
			/// </summary>
			public string LookupNamespace(string prefix)
			{
				namespaces.TryGetValue(prefix, out var result);
				return result;
			}

			/// <summary>
			/// Linear search that returns the first prefix bound to the URI, or null.
			/// </summary>
			public string LookupPrefix(string namespaceName)
			{
				foreach (var item in namespaces)
				{
					if (namespaceName == item.Value)
						return item.Key;
				}
				return null;
			}

		}

		/// <summary>
		/// Turns HTML into plain text by running a fixed sequence of regex replacements; the order
		/// matters because later rules rely on tags that earlier rules normalized.
		/// </summary>
		class HtmlToPlain
		{
			List<IRegExReplace> regularExpressions = new List<IRegExReplace>();

			public HtmlToPlain()
			{
				var options = RegexOptions.IgnoreCase;
				// Head tags are first rewritten to a bare <head>, so the next rule can drop the
				// whole head block once.
				regularExpressions.Add(new RegExReplace("<( )*head([^>])*>", "<head>", count: 1, options: options));
				regularExpressions.Add(new RegExReplace("(<head>).*(</head>)", string.Empty, count: 1, options: options));
				regularExpressions.Add(new RegExReplace("<( )*script([^>])*>", "<script>", options: options));
				regularExpressions.Add(new RegExReplace(@"(<( )*(/)( )*script( )*>)", @"</script>", options: options));
				regularExpressions.Add(new RegExReplace("(<script>).*(</script>)", string.Empty, options: options));
				regularExpressions.Add(new RegExReplace("<( )*style([^>])*>", "<style>", options: options));
				regularExpressions.Add(new RegExReplace(@"(<( )*(/)( )*style( )*>)", @"</style>", options: options));
				regularExpressions.Add(new RegExReplace("(<style>).*(</style>)", string.Empty, options: options));
				// Cells become tabs and line-level tags become newlines before all remaining tags
				// are removed, so the layout survives as whitespace.
				regularExpressions.Add(new RegExReplace("<( )*td([^>])*>", "\t", options: options));
				regularExpressions.Add(new RegExReplace("<( )*br( )*>|<( )*li( )*>", "\n", options: options));
				regularExpressions.Add(new RegExReplace("<( )*div([^>])*>|<( )*tr([^>])*>|<( )*p([^>])*>", "\n", options: options));
				regularExpressions.Add(new RegExReplace("<[^>]*>", string.Empty, options: RegexOptions.None));
				// Entities are decoded only after tags are gone, so an encoded &lt; is not
				// mistaken for the start of a tag.
				regularExpressions.Add(new RegExReplaceHtml());
				// Collapses two or more whitespace characters other than CR and LF into one space;
				// the next rule then folds each newline and the whitespace around it into a single
				// newline.
				regularExpressions.Add(new RegExReplace(@"([^\S^\r^\n]{2,})", " "));
				regularExpressions.Add(new RegExReplace(@"\s*[\n\r]+\s*", "\n"));
			}

			public string StripHTML(StringBuilder source)
			{
				// Line breaks and tabs become spaces first, so patterns using . can span what were
				// separate lines; the caller's StringBuilder is changed in place.
				for (int i = 0; i < source.Length; i++)
				{
					var c = source[i];
					switch (c)
					{
						case '\r':
						case '\n':
						case '\t':
							source[i] = ' ';
							break;
					}
				}
				string result = source.ToString();
				foreach (var regEx in regularExpressions)
				{
					result = regEx.Replace(result);
				}
				return result;
			}

			class RegExReplace : IRegExReplace
			{
				Regex regEx;
				string replace;
				int count;

				public RegExReplace(string pattern, string replaceText, int count, RegexOptions options)
				{
					Set(pattern, replaceText, count: count, options: options);
				}

				public RegExReplace(string pattern, string replaceText, int count)
				{
					Set(pattern, replaceText, count: count);
				}

				public RegExReplace(string pattern, string replaceText, RegexOptions options)
				{
					Set(pattern, replaceText, options: options);
				}

				public RegExReplace(string pattern, string replaceText)
				{
					Set(pattern, replaceText);
				}

				public string Replace(string text)
				{
					string result;
					// A count of -1, the default from Set, replaces every match; a positive count
					// limits the replacements, e.g. 1 for the head rules.
					if (count > 0)
						result = regEx.Replace(text, replace, count);
					else
						result = regEx.Replace(text, replace);
					return result;
				}

				public void Set(string pattern, string replaceText, int count = -1, RegexOptions options = RegexOptions.None)
				{
					regEx = new Regex(pattern, RegexOptions.Compiled | options);
					this.replace = replaceText;
					this.count = count;
				}
			}

			class RegExReplaceHtml : IRegExReplace
			{
				/// <summary>
				/// Matches an entity of two to six characters between &amp; and ;, e.g. &amp;amp;
				/// becomes &amp;; if decoding throws, the match becomes a space.
				/// </summary>
				Regex regExHtml = new Regex("&([^;]{2,6});", RegexOptions.Compiled);

				public string Replace(string text)
				{
					var result = regExHtml.Replace(text, m =>
					{
						try
						{
							return System.Web.HttpUtility.HtmlDecode(m.Value);
						}
						catch
						{
							return " ";
						}
					});
					return result;
				}
			}

			interface IRegExReplace
			{
				string Replace(string text);
			}

		}

	}
}
