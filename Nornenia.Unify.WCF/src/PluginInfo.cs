/*
 * Carries one plugin file's name, path, UTC write time, size and download URL as a WCF data
 * contract, with each field exposed as a DataMember property.
 */
using System.Runtime.Serialization;
using System;
using System.Diagnostics;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// DataContractSerializer writes only the [DataMember] properties, and the debugger display
    /// shows just the download URL.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("URL = {FileDownloadUrl}")]
    public class PluginInfo
    {
        private string _FileName;
        private string _PathName;
        private DateTime _LastWriteTimeUtc;
        private long _FileSize;
        private string _FileDownloadUrl;

        public PluginInfo()
        {
        }

        [DataMember]
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        [DataMember]
        public string PathName
        {
            get { return _PathName; }
            set { _PathName = value; }
        }

        [DataMember]
        public DateTime LastWriteTimeUtc
        {
            get { return _LastWriteTimeUtc; }
            set { _LastWriteTimeUtc = value; }
        }

        [DataMember]
        public long FileSize
        {
            get { return _FileSize; }
            set { _FileSize = value; }
        }

        [DataMember]
        public string FileDownloadUrl
        {
            get { return _FileDownloadUrl; }
            set { _FileDownloadUrl = value; }
        }

        /// <summary>
        /// Passes each of the five values through the ToStringEx extension from
        /// Nornenia.Unify.Common and joins them into one line of name=value parts.
        /// </summary>
        public override string ToString()
        {
            return $"FileName={FileName.ToStringEx()}, PathName={PathName.ToStringEx()}, LastWriteTimeUtc={LastWriteTimeUtc.ToStringEx()}, FileSize={FileSize.ToStringEx()}, FileDownloadUrl={FileDownloadUrl.ToStringEx()}";
        }
    }
}
