/*
 * Holds a job's settings; XmlSerializer writes the target queue id as an XML attribute.
 */
using System.Xml.Serialization;

namespace inPoint.Jobs
{
    public class JobsQueueHandlerJobSettings
    {
        private int jobsQueueId;

        public JobsQueueHandlerJobSettings()
        {
        }

        [XmlAttribute]
        public int JobsQueueId
        {
            get { return jobsQueueId; }
            set { jobsQueueId = value; }
        }
    }
}
