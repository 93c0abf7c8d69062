/*
 * Declares a converter that starts a file conversion and returns a job result, whose JobId is then
 * used to query, delete or cancel that job.
 */
using System.Collections.Generic;

namespace Nornenia.Conversion.Service.Contract
{
    public interface IFileConverter
    {
        Dictionary<string, List<string>> SupportedConversions { get; }

        FileConversionJobResult ConvertFile(string from, string to, byte[] content, byte[] annotations, string jobName);
        FileConversionJobResult GetJobStatus(string jobId, bool clean, bool returnContent);
        void DeleteJob(string jobId);
        void CancelJob(string jobId);
    }
}
