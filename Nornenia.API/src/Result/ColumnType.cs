using System;
using System.Runtime.Serialization;

namespace Nornenia.API.Result
{
    /// <summary>
    /// The column type.<br/>
    /// </summary>
    [Serializable()]
    [DataContract]
    public enum ColumnType
    {
        /// <summary>
        /// Simple text.<br/>
        /// </summary>
        [EnumMember]
        Text = 0,

        /// <summary>
        /// An icon.<br/>
        /// </summary>
        [EnumMember]
        Icon = 1,

        /// <summary>
        /// A hyper link.<br/>
        /// </summary>
        [EnumMember]
        Hyperlink = 2,

        /// <summary>
        /// An icon with a hyper link.<br/>
        /// </summary>
        [EnumMember]
        HyperlinkedIcon = 3,

        /// <summary>
        /// The trailing comma lets new members be appended after this one.
        /// </summary>
        [EnumMember]
        UserImage = 4,
    }
}
