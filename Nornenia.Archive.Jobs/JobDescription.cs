using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Nornenia.Archive.Jobs
{
    /// <summary>
    /// A job as the job manager stores it: which class runs it, where (AppBase/AppConfig), when
    /// (Schedules), for which tenant and product, its settings (XML-serialised, see
    /// <see cref="ReadSettingsXML{T}"/>) and the counters of its runs. Sent over WCF by the
    /// job-manager client and by NorneniaWCF's Jobs*/AdSync* operations.
    /// </summary>
    [DataContract(Namespace = "http://schemas.nornenia.com/Archive/Jobs")]
    public partial class JobDescription
    {
        /// <summary>Id given by the job manager on CreateJob.</summary>
        [DataMember]
        public string JobId { get; set; }

        [DataMember]
        public string JobName { get; set; }

        /// <summary>Assembly-qualified name of the <see cref="Job"/> class.</summary>
        [DataMember]
        public string JobClass { get; set; }

        [DataMember]
        public JobType JobType { get; set; }

        [DataMember]
        public Product Product { get; set; }

        /// <summary>Tenant the job works for; 0 means no particular tenant (all tenants).</summary>
        [DataMember]
        public int Tenant { get; set; }

        /// <summary>Application folder the job class is loaded from.</summary>
        [DataMember]
        public string AppBase { get; set; }

        /// <summary>Configuration file of the job's application domain.</summary>
        [DataMember]
        public string AppConfig { get; set; }

        /// <summary>Inactive jobs are kept but not scheduled.</summary>
        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public List<DailySchedule> Schedules { get; set; } = new List<DailySchedule>();

        /// <summary>Job settings as serialised XML (UTF-8).</summary>
        [DataMember]
        public byte[] Settings { get; set; }

        [DataMember]
        public JobState Status { get; set; }

        /// <summary>Errors counted over the runs so far; jobs continue from it in Init.</summary>
        [DataMember]
        public int CurErrors { get; set; }

        /// <summary>Items processed over the runs so far; jobs continue from it in Init.</summary>
        [DataMember]
        public int Processed { get; set; }

        [DataMember]
        public DateTime? LastRun { get; set; }

        [DataMember]
        public DateTime? FinishDate { get; set; }

        /// <summary>
        /// Deserialises <see cref="Settings"/> as <typeparamref name="T"/> (XmlSerializer).
        /// No settings give null. Settings that are not a <typeparamref name="T"/> (another job's
        /// settings, broken XML) give null when <paramref name="suppressErrors"/> is set and throw
        /// otherwise.
        /// </summary>
        public T ReadSettingsXML<T>(bool suppressErrors) where T : class
        {
            if (Settings == null || Settings.Length == 0)
                return null;

            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var stream = new MemoryStream(Settings))
                using (var reader = XmlReader.Create(stream))
                {
                    if (!serializer.CanDeserialize(reader))
                        throw new InvalidOperationException(string.Format("The settings of job {0} are not of type {1}.", JobName, typeof(T).Name));
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception) when (suppressErrors)
            {
                return null;
            }
        }

        /// <summary>Serialises <paramref name="settings"/> into <see cref="Settings"/>; null clears them.</summary>
        public void WriteSettingsXML<T>(T settings) where T : class
        {
            if (settings == null)
            {
                Settings = null;
                return;
            }

            var serializer = new XmlSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    serializer.Serialize(writer, settings);
                }
                Settings = stream.ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", JobName, JobId);
        }
    }
}
