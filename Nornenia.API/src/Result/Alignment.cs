using System;
using System.Runtime.Serialization;

namespace Nornenia.API.Result
{
    /// <summary>
    /// The alignment for a cell part.<br/>
    /// </summary>
	[Serializable()]
	[DataContract]
	public enum Alignment
	{
        /// <summary>
        /// The alignment is not defined.<br/>
        /// </summary>
		[EnumMember]
        NotSet = 0,

        /// <summary>
        /// The cell part is left aligned.<br/>
        /// </summary>
		[EnumMember]
		Left = 1,

        /// <summary>
        /// The cell part is centered.<br/>
        /// </summary>
		[EnumMember]
		Center = 2,

        /// <summary>
        /// The cell part is right aligned.<br/>
        /// </summary>
		[EnumMember]
		Right = 3,

		/// <summary>
		/// No doc comment here; Justify was added after Right and keeps its value of 4.
		/// </summary>
		[EnumMember]
        Justify = 4
	}
}
