/*
 * Turns an XML file into plain text by collecting attribute values, text, CDATA and comments in
 * document order. Each element's attributes go on one line, and each other node on its own line.
 * If the reader meets malformed XML, the raw file is read again and tags are stripped with a
 * regular expression that Init can replace via FailbackRegex.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using inPoint.Fulltext.API.FileToText;

namespace inPoint.Fulltext.FileToText.Plugins
{
  public class XmlClean : IFileToText
  {
    /// <summary>
    /// Matches an opening or closing tag with its attributes; quoted values may contain '&gt;', and
    /// the atomic groups prevent backtracking.
    /// </summary>
    private Regex regEx = new Regex(
      @"(?></?\w+)(?>(?:[^>'\""]+|'[^']*'|""[^""]*"")*)>",
      RegexOptions.Multiline | RegexOptions.Compiled);

    #region Implementation of IFileToText

    public ExtractInfo Extract(string filePath, List<string> supportedExtensions)
    {
      XmlReaderSettings readerSettings = new XmlReaderSettings();
      readerSettings.IgnoreProcessingInstructions = true;
      readerSettings.ValidationFlags = XmlSchemaValidationFlags.None;
      readerSettings.ValidationType = ValidationType.None;
      // Invalid characters pass through instead of raising XmlException and forcing the fallback.
      readerSettings.CheckCharacters = false;
      try
      {
        // With the default DtdProcessing, a file with a DOCTYPE also raises XmlException and takes
        // the regex path.
        using (XmlReader reader = XmlReader.Create(filePath, readerSettings))
        {
          var sb = new StringBuilder();
          while (reader.Read())
          {
            switch (reader.NodeType)
            {
              case XmlNodeType.Element:
                if (reader.HasAttributes)
                {
                  for (int i = 0; i < reader.AttributeCount; i++)
                  {
                    sb.Append(reader.GetAttribute(i));
                    sb.Append(" ");
                  }
                  sb.AppendLine();
                }
                break;
              case XmlNodeType.Text:
              case XmlNodeType.CDATA:
                sb.AppendLine(reader.Value);
                break;
              case XmlNodeType.Comment:
                sb.AppendLine(reader.Value);
                break;
            }
          }
          return new ExtractInfo() { Body = sb.ToString() }; ;
        }
      }
      catch (XmlException)
      {
        // Text collected before the error is discarded; the fallback starts over on the raw file.
        var sBody = File.ReadAllText(filePath);
        return new ExtractInfo() { Body = regEx.Replace(sBody, "") };
      }
    }

    public void Init(IDictionary<string, string> arguments)
    {
      // Only an explicit FailbackRegex replaces the default pattern, with the same options.
      if (arguments != null
        && arguments.ContainsKey("FailbackRegex"))
      {
        var failbackRegex = arguments["FailbackRegex"];
        this.regEx = new Regex(
          failbackRegex,
          RegexOptions.Multiline | RegexOptions.Compiled);
      }
    }

    public void Shutdown()
    {
    }

    #endregion
  }
}
