namespace inPoint.Fulltext.API.FileToText
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    using Nornenia.API;

    public enum KnownArguments
    {
        /// <summary>
        /// Names of entries expected in the argument dictionary passed to Init.
        /// </summary>
        TempDir = 1,
        KeepTempFiles = 2
    }

    /// <summary>
    /// Wraps extracted text and metadata
    /// </summary>
    [DataContract]
    public class ExtractInfo
    {
        [DataMember]
        public string Body;

        /// <summary>
        /// Name/value metadata collected from the file; it may be null when none was added.
        /// </summary>
        [DataMember]
        public List<NameValue> FileMetaData;

        [DataMember]
        public FulltextStatus Status;

        [DataMember]
        public List<string> ExtractedFiles;

        // Do not serialize at the moment, might be useful later
        public List<string> FileHashes;
        public ExtractInfo()
        {
        }

        public ExtractInfo(FulltextStatus status, string body, string hash)
        {
            this.Status = status;
            this.Body = body;
            // An empty or null hash leaves FileHashes null instead of holding a blank entry.
            if (!string.IsNullOrEmpty(hash))
                this.FileHashes = new List<string>() { hash };
        }

        public bool HasExtractedFiles { get { return this.ExtractedFiles != null && this.ExtractedFiles.Count > 0; } }

        /// <summary>
        /// Appends to the existing lists and creates them on first use; null inputs are skipped,
        /// and duplicates are kept.
        /// </summary>
        public void AppendFileMetaData(List<NameValue> meta, List<string> hashes)
        {
            if (meta != null)
            {
                if (this.FileMetaData == null)
                    this.FileMetaData = new List<NameValue>();
                this.FileMetaData.AddRange(meta);
            }
            if (hashes != null)
            {
                if (this.FileHashes == null)
                    this.FileHashes = new List<string>();
                this.FileHashes.AddRange(hashes);
            }
        }
    }

    /// <summary>
    /// Contract of the file service
    /// </summary>
    [ServiceContract(Namespace = @"http://www.vendor.example/webservices/inPoint/Fulltext")]
    public interface IFileToText
    {
        /// <summary>
        /// Init the service with a dictionary of arguments.
        /// </summary>
        [OperationContract, FaultContract(typeof(FileToTextFault))]
        void Init(IDictionary<string, string> arguments);
        /// <summary>
        /// Exctract the Fulltext information. The supportedExtensions are provided so a extractor needs to know which subfiles to return
        /// </summary>
        [OperationContract, FaultContract(typeof(FileToTextFault))]
        ExtractInfo Extract(string filePath, List<string> supportedExtensions);
        /// <summary>
        /// Shutdown method
        /// </summary>
        [OperationContract, FaultContract(typeof(FileToTextFault))]
        void Shutdown();
    }

    /// <summary>
    /// Fault contract of file extractor communication
    /// </summary>
    [DataContract]
    public class FileToTextFault
    {
        /// <summary>
        /// A known error code
        /// </summary>
        [DataMember]
        public int ErrorCode;

        /// <summary>
        /// Human readable error message, fill this with specific message.
        /// </summary>
        [DataMember]
        public string ErrorMessage;

        /// <summary>
        /// Human readable exception message, similar to the full exception (this might include the stack info!)
        /// </summary>
        [DataMember]
        public string ExceptionMessage;

        /// <summary>
        /// Defines that the remote application does not need to be restarted
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool NoRestart;

        /// <summary>
        /// Text string, to show in consoles or include to logs.
        /// </summary>
        public override string ToString()
        {
            return string.Format("FileToTextFault: ErrorCode='{0}', ErrorMessage='{1}', ExceptionMessage='{2}', NoRestart='{3}'",
                this.ErrorCode, this.ErrorMessage, this.ExceptionMessage, this.NoRestart);
        }

        /// <summary>
        /// CallerMemberName puts the calling method's name in front of the message, for example
        /// "Extract: file locked".
        /// </summary>
        public static FaultException<FileToTextFault> CreateFaultExMessage(int errorCode, string errorMessage, string exceptionMessage, bool noRestart = false, [CallerMemberName] string methodName = "")
        {
            var result = new FileToTextFault
            {
                ErrorCode = errorCode,
                ErrorMessage = methodName + ": " + errorMessage,
                ExceptionMessage = exceptionMessage,
                NoRestart = noRestart
            };
            // The fault text repeats ToString so that logs show every field even without the typed
            // detail.
            return new FaultException<FileToTextFault>(result, result.ToString());
        }

        /// <summary>
        /// Same as CreateFaultExMessage with an empty ExceptionMessage, so the field is never null.
        /// </summary>
        public static FaultException<FileToTextFault> CreateFault(int errorCode, string errorMessage, bool noRestart = false, [CallerMemberName] string methodName = "")
        {
            var result = new FileToTextFault
            {
                ErrorCode = errorCode,
                ErrorMessage = methodName + ": " + errorMessage,
                ExceptionMessage = string.Empty,
                NoRestart = noRestart
            };
            return new FaultException<FileToTextFault>(result, result.ToString());
        }
    }
}
