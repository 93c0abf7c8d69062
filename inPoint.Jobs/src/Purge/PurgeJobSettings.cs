/*
 * Holds purge job options as public fields for XML serialization, while the XmlIgnore properties
 * swap in defaults when a deserialized value is zero or null.
 */
using System.Xml.Serialization;

namespace inPoint.Jobs.Purge
{
  public class PurgeJobSettings
  {
    public string PurgeId;

    public string CsvSeparator = ";";
    public string CsvStringChar = "\"";
    public KeepRequestEnum KeepRequest = KeepRequestEnum.Request;
    public int CommandTimeout = 600;

    [XmlIgnore]
    public int CommandTimeoutOrDefault => CommandTimeout != 0 ? CommandTimeout : 600;

    [XmlIgnore]
    public string CsvSeparatorOrDefault => CsvSeparator ?? "";

    [XmlIgnore]
    public string CsvStringCharOrDefault => CsvStringChar ?? "";

    /// <summary>
    /// A KeepRequest of 0 counts as unset and yields Request.
    /// </summary>
    [XmlIgnore]
    public KeepRequestEnum KeepRequestOrDefault => KeepRequest == 0 ? KeepRequestEnum.Request : KeepRequest;
  }
}
