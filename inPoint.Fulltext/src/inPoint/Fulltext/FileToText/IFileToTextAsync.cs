/*
 * WCF service contract that exposes text extraction as task-based asynchronous operations. Its
 * Name is set to "IFileToText", so the contract is published under that name and not the interface
 * name. Every operation declares FileToTextFault as its typed fault.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using inPoint.Fulltext.API.FileToText;

namespace inPoint.Fulltext.FileToText
{
    [ServiceContract(Namespace = "http://www.vendor.example/webservices/inPoint/Fulltext", Name = "IFileToText")]
    public interface IFileToTextAsync
    {
        [OperationContract]
        [FaultContract(typeof(FileToTextFault))]
        Task Init(IDictionary<string, string> arguments);

        /// <summary>
        /// Takes the file path and a list of extensions and returns the extraction result as an
        /// ExtractInfo.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FileToTextFault))]
        Task<ExtractInfo> Extract(string filePath, List<string> supportedExtensions);

        [OperationContract]
        [FaultContract(typeof(FileToTextFault))]
        Task Shutdown();
    }
}
