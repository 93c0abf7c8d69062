using System.Xml.Serialization;

namespace inPoint.Jobs
{
    /// <summary>
    /// Settings for one inPoint client data folder in the cleanup job.
    /// </summary>
    public class CleanupInPointJobSetting
    {
        /// <summary>
        /// Gets/Sets the age in days to delete
        /// </summary>
        [XmlAttribute]
        public int DeleteAgeDays = 0;
        /// <summary>
        /// Array with filenames to include in deletion. unix wildcards included
        /// </summary>
        [XmlElement]
        public string[] Include;
        /// <summary>
        /// Array with filenames to exclude in deletion. unix wildcards included 
        /// </summary>
        [XmlElement]
        public string[] Exclude;
    }

    /// <summary>
    /// Settings for the cleanup job. Fields not present in the XML keep the initial values below.
    /// </summary>
    public class CleanUpJobSettings
    {
        /// <summary>
        /// Gets/Sets the age in days to delete Reminders
        /// </summary>
        public int DeleteAgeDaysReminder;
        /// <summary>
        /// Gets/Sets the age in days to delete Share
        /// </summary>
        public int DeleteAgeDaysShare;
        /// <summary>
        /// Gets/Sets the age in days to delete Erledigte Aufgaben
        /// </summary>
        public int DeleteAgeDaysJobs;
        /// <summary>
        /// Gets/Sets if the ignore folder should not be checked in schedule
        /// </summary>
        public bool SkipShare = false;
        /// <summary>
        /// Gets/Sets if the to do folder should not be checked in schedule
        /// </summary>
        public bool SkipReminder = false;
        /// <summary>
        /// Gets/Sets if the shreddir folder should not be checked in schedule
        /// </summary>
        public bool SkipRecycleBin = false;
        /// <summary>
        /// Gets/Sets if the jobs folder should not be checked in schedule
        /// </summary>
        public bool SkipJobs = false;
        /// <summary>
        /// One entry per inpoint client data folder
        /// </summary>
        [XmlElement("inPoint.Jobs")]
        public System.Collections.Generic.List<CleanupInPointJobSetting> inPointJobs = null;
        /// <summary>
        /// Gets/Sets the age in days to delete inPointSync.log
        /// </summary>
        public int DeleteAgeDays = 30;
    }
}
