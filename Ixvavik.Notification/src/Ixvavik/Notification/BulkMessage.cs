using System;
using System.Collections.Generic;
using System.Net.Mail;
using wpcommon;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using static Localization.ControlString;
namespace Ixvavik.Notification
{
	/// <summary>
	/// This class represents a set of messages that must be sent in bulk to one user.
	/// </summary>
	[Serializable]
	public class BulkMessage
	{
		List<Message> messages;
		User user;

		/// <summary>
		/// Create empty instance of BulkMessage
		/// </summary>
		public BulkMessage()
		{
			user = null;
			this.messages = new List<Message>();

		}
		/// <summary>
		/// Create an instance of BulkMessage which includes a User and a collection of messages
		/// </summary>
		/// <param name="user"></param>
		/// <param name="messages"></param>
		public BulkMessage(User user, List<Message> messages)
		{
			this.user = user;
			this.messages = messages;

		}
#pragma warning disable 1591

		public User User
		{
			get
			{
				return this.user;
			}
			set
			{
				this.user = value;
			}
		}
		public List<Message> Messages
		{
			get
			{
				return this.messages;
			}
			set
			{
				this.messages = value;
			}
		}
		public int MessageCount
		{
			get
			{
				// A null list counts as zero messages instead of throwing.
				if (this.messages != null)
					return this.messages.Count;
				else
					return 0;
			}
			set
			{
				// The setter ignores its value; the count always comes from Messages.
				;
			}
		}
#pragma warning restore 1591
	}
}
