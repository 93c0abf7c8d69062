using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Nornenia.Unify.Common.Job
{
    /// <summary>
    /// Settings of a relocation request in the inPoint job queue (job type <see cref="ID"/>, XML in the queue row's
    /// settings), as JobsQueueHandlerJob and RelocationJobWorker read them: the documents are rewritten by
    /// INorneniaArchive.RewriteDocument with these options.
    /// </summary>
    [Serializable]
    public partial class RelocationJobSetting
    {
        /// <summary>Job type of relocation requests in the queue (as UpdateAfterMoveJob.ID: the class's job name).</summary>
        public const string ID = @"RelocationJob";

        /// <summary>Rewrite every version of a document, not only the current one.</summary>
        [XmlAttribute]
        public bool KeepVersions;

        /// <summary>Retention of the rewritten documents in months; null keeps the archive unit's default.</summary>
        [XmlElement(IsNullable = true)]
        public int? RetentionTimeMonths;

        /// <summary>Storage scheme the documents are moved to.</summary>
        [XmlAttribute]
        public int StorageSchemeId;

        /// <summary>Index values set on the rewritten documents (converted to the template property's type), or none.</summary>
        [XmlArrayItem("Attribute")]
        public List<AdditionalAttribute> AdditionalAttributes;

        /// <summary>Settings of a request that carries none: current version only, default retention and scheme 0.</summary>
        public static RelocationJobSetting CreateDefault()
        {
            return new RelocationJobSetting();
        }

        /// <summary>One index value: user property name and its value as text.</summary>
        [Serializable]
        public partial class AdditionalAttribute
        {
            [XmlAttribute]
            public string Name;

            [XmlAttribute]
            public string Value;
        }
    }
}
