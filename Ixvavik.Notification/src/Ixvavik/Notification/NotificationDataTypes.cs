using System.Runtime.Serialization;

namespace Ixvavik.Notification
{
    /// <summary>
    /// Plain enum without a data contract, so its values are not part of the serialized contract.
    /// </summary>
    public enum Interval { Immediately, Hourly, DailyTwice, DailyOnce, Weekly, Queued };

    /// <summary>
    /// Fixed sending interval
    /// </summary>
    [DataContract(Name = "FixInterval")]
    public enum FixInterval
    {
        /// <summary>
        /// Message must be sent immediately
        /// </summary>
        [EnumMember]
        Immediately = -1
    }

    /// <summary>
    /// Indicates reoccurrence of a time trigger
    /// </summary>
    [DataContract(Name = "Reoccurrence")]
    public enum Reoccurrence
    {
        /// <summary>
        /// One time task
        /// </summary>
        [EnumMember]
        Once = 0,

        /// <summary>
        /// Daily occurrence
        /// </summary>
        [EnumMember]
        Daily = 1,

        /// <summary>
        /// Work days
        /// </summary> 
        [EnumMember]
        DailyWorkDays = 2,

        /// <summary>
        /// Weekly occurrence
        /// </summary>
        [EnumMember]
        Weekly = 10,

        /// <summary>
        /// Monthly occurrence
        /// </summary>
        [EnumMember]
        Monthly = 50,

        /// <summary>
        /// Quarterly occurrence
        /// </summary>
        [EnumMember]
        Quarterly = 99,

        /// <summary>
        /// Yearly occurrence
        /// </summary>
        [EnumMember]
        Yearly = 100
    }

    /// <summary>
    /// Priority of a message
    /// </summary>
    [DataContract(Name = "Priority")]
    public enum Priority
    {
        /// <summary>
        /// Message must be sent immediately
        /// </summary>
        [EnumMember]
        Immediately = 10,

        /// <summary>
        /// High priority
        /// </summary>
        [EnumMember]
        High = 3,

        /// <summary>
        /// Medium priority
        /// </summary>
        [EnumMember]
        Medium = 2,

        /// <summary>
        /// Low priority
        /// </summary>
        [EnumMember]
        Low = 1,

        /// <summary>
        /// Kept as set, but read back through Message.Priority as Immediately
        /// </summary>
        [EnumMember]
        DoNotNotify = 0,
        // The lowest priority, as NorneniaWCF names it, is Low.
        [EnumMember]
        Lowest = Low,
        // Normal (the default of the admin API notifications) is Medium.
        Normal = Medium
    }

    /// <summary>
    /// Format of a message body
    /// </summary>
    [DataContract(Name = "MessageFormat")]
    public enum MessageFormat
    {
        /// <summary>
        /// Plain text format
        /// </summary>
        [EnumMember]
        Text = 0,

        /// <summary>
        /// HTML format
        /// </summary>
        [EnumMember]
        HTML = 1,
        // Plain, as NorneniaWCF names it, is Text.
        [EnumMember]
        Plain = Text
    }

    /// <summary>
    /// Type of a recipient address
    /// </summary>
    [DataContract(Name = "AddressType")]
    public enum AddressType
    {
        /// <summary>
        /// SMTP email format
        /// </summary>
        [EnumMember]
        SMTP = 0
    }

    /// <summary>
    /// Members have implicit values, User 0 and Group 1. Reordering them changes the stored and
    /// serialized numbers.
    /// </summary>
    [DataContract()]
    [System.Serializable()]
    public enum RecipientType
    {
        [EnumMember]
        User,
        [EnumMember]
        Group
    }
}
