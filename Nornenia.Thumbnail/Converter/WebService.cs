using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Nornenia.Thumbnail.Converter
{
    /// <summary>
    /// SOAP client of the thumbnail converter web service (WebService.asmx) of the conversion server. Set Url
    /// (and credentials) before calling.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "WebServiceSoap", Namespace = WebService.ServiceNamespace)]
    public partial class WebService : SoapHttpClientProtocol
    {
        public const string ServiceNamespace = "http://tempuri.org/";

        /// <summary>The file name extensions (with leading dot) the service converts.</summary>
        [SoapDocumentMethod(ServiceNamespace + "GetConvertibleExtensions", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public string[] GetConvertibleExtensions()
        {
            object[] results = Invoke("GetConvertibleExtensions", new object[0]);
            return (string[])results[0];
        }

        /// <summary>Whether the service converts files with this extension (given with its leading dot).</summary>
        [SoapDocumentMethod(ServiceNamespace + "IsExtensionConvertible", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public bool IsExtensionConvertible(string extension)
        {
            object[] results = Invoke("IsExtensionConvertible", new object[] { extension });
            return (bool)results[0];
        }

        /// <summary>Converts the file; the name tells the service its type.</summary>
        [SoapDocumentMethod(ServiceNamespace + "Convert", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public byte[] Convert(string fileName, byte[] data)
        {
            object[] results = Invoke("Convert", new object[] { fileName, data });
            return (byte[])results[0];
        }
    }
}
