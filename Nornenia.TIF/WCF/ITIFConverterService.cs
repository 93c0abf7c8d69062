using System.ServiceModel;

namespace Nornenia.TIF.WCF
{
    /// <summary>
    /// WCF contract of the TIFF converter service of the conversion server (net.tcp, streamed).
    /// </summary>
    [ServiceContract]
    public partial interface ITIFConverterService
    {
        /// <summary>Whether files with this extension (given with its leading dot) can be converted.</summary>
        [OperationContract]
        bool IsExtensionConvertible(string extension);

        /// <summary>Converts the file; the name tells the service its type.</summary>
        [OperationContract]
        byte[] Convert(string fileName, byte[] data);
    }
}
