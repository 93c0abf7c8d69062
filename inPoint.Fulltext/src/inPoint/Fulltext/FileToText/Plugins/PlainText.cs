/*
 * Returns a file's whole contents as the body via File.ReadAllText; supportedExtensions is ignored
 * and there is nothing to set up or shut down.
 */
using System.Collections.Generic;
using System.IO;
using inPoint.Fulltext.API.FileToText;

namespace inPoint.Fulltext.FileToText.Plugins
{
  public class PlainText : IFileToText
  {
    #region Implementation of IFileToText

    public ExtractInfo Extract(string filePath, List<string> supportedExtensions)
    {
      return new ExtractInfo() { Body = File.ReadAllText(filePath) };
    }

    public void Init(IDictionary<string, string> arguments)
    {
    }

    public void Shutdown()
    {
    }

    #endregion
  }
}
