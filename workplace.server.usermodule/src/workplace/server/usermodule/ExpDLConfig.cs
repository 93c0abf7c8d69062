/*
 * Holds the settings of one group, keyed by GID, that select messages by minimal size, minimal
 * date value, message classes, excluded folders and several flags, and moves them between a
 * DataRow and its fields. The DataRow constructor reads a stored row, and FillRow writes the same
 * columns back. Name and JOBID are never read from or written to the row. Flags are kept as short
 * 0/1 values, as in the row, and are exposed as bool properties. The two lists are stored in the
 * row as single strings joined with ';'.
 */
using System;
using System.Data;
using log4net;
using workplace.server;

namespace workplace.server.usermodule
{
	[Serializable]
	public class ExpDLConfig 
	{
		protected int _gid;

		protected string _name;

		protected int _jobid;

		protected short _enabled;

		protected long _minSize;

		protected int _minDate;

		protected short _bodyAsContent;

		protected string[] _messageClasses;

		protected short _excludeInbox;

		protected short _excludeOutbox;

		protected short _excludeSent;

		protected short _excludeDeleted;

		protected string[] _excludeFolders;

		protected short _unread;

		protected string _otherCriteria;

		/// <summary>
		/// Defaults for a group with no stored row: JOBID -1, disabled, minimal size 100, minimal
		/// date 10, every exclude flag and the body and unread flags set, and empty criteria and
		/// lists so FillRow can join them without a null check.
		/// </summary>
		public ExpDLConfig(int GID)
		{
			_gid = GID;
			_jobid = -1;
			_enabled = 0;
			_minSize = 100;
			_minDate = 10;
			_bodyAsContent = 1;
			_excludeInbox = 1;
			_excludeOutbox = 1;
			_excludeSent = 1;
			_excludeDeleted = 1;
			_unread = 1;
			_otherCriteria = "";
			_messageClasses = new string[0];
			_excludeFolders = new string[0];
		}

		/// <summary>
		/// Each cast needs the exact boxed column type: short for flags, long for MINIMALSIZE and
		/// int for GID and MINIMALDATE. A DBNull or a differently typed value throws, and the
		/// exception is logged and rethrown, so no half-filled object reaches the caller.
		/// </summary>
		public ExpDLConfig(DataRow dbRow)
		{
			try
			{
				_gid = (int) dbRow["GID"];
				_enabled = (short) dbRow["ENABLED"];
				_minSize = (long) dbRow["MINIMALSIZE"];
				_minDate = (int) dbRow["MINIMALDATE"];
				_bodyAsContent = (short) dbRow["BODYASCONTENT"];
				_excludeInbox = (short) dbRow["EXCLUDEINBOX"];
				_excludeOutbox = (short) dbRow["EXCLUDEOUTBOX"];
				_excludeSent = (short) dbRow["EXCLUDESENT"];
				_excludeDeleted = (short) dbRow["EXCLUDEDELETED"];
				_unread = (short) dbRow["UNREAD"];
				// ToString turns a DBNull column into an empty string, so these three text columns
				// tolerate nulls where the cast columns do not.
				_otherCriteria = dbRow["OTHERCRITERIA"].ToString();
				string msgClass = dbRow["MESSAGECLASSES"].ToString();
				string execlFolders = dbRow["EXCLUDEFOLDERS"].ToString();
				// The empty check matters because splitting "" yields one empty element rather
				// than none; "A;B" becomes {"A","B"}, "" becomes a zero-length array.
				if (msgClass != "")
				{
					char[] splitOn = {';'};
					_messageClasses = msgClass.Split(splitOn);
				}
				else
				{
					_messageClasses = new string[0];
				}
				if (execlFolders != "")
				{
					char[] splitOn = {';'};
					_excludeFolders = execlFolders.Split(splitOn);
				}
				else
				{
					_excludeFolders = new string[0];
				}
			}
			catch (Exception ex)
			{
				log.Warn("ExpDLConfig.ctor(DataRow);  " + ex.Message);
				throw ex;
			}
		}

		private static readonly ILog log = LogManager.GetLogger("UserModule.ExpDLConfig");

		/// <summary>
		/// Writes every stored column and joins each list with ';', e.g. {"A","B"} gives "A;B" and
		/// an empty list gives "". On any failure, such as a missing column or a null list, it logs
		/// and returns false instead of throwing, and the row may then be partly written.
		/// </summary>
		public bool FillRow(ref DataRow dbRow)
		{
			try
			{
				dbRow["GID"] = _gid;
				dbRow["ENABLED"] = _enabled;
				dbRow["MINIMALSIZE"] = _minSize;
				dbRow["MINIMALDATE"] = _minDate;
				dbRow["BODYASCONTENT"] = _bodyAsContent;
				dbRow["EXCLUDEINBOX"] = _excludeInbox;
				dbRow["EXCLUDEOUTBOX"] = _excludeOutbox;
				dbRow["EXCLUDESENT"] = _excludeSent;
				dbRow["EXCLUDEDELETED"] = _excludeDeleted;
				dbRow["UNREAD"] = _unread;
				dbRow["OTHERCRITERIA"] = _otherCriteria;
				string msgClasses = "";
				string execlFolders = "";
				for (int i = 0; i < _messageClasses.Length; i++)
				{
					msgClasses = msgClasses + _messageClasses[i] + ";";
				}
				// TrimEnd drops every trailing ';', so trailing empty elements are lost: {"A",""}
				// is written as "A" and reads back as {"A"}.
				msgClasses = msgClasses.TrimEnd(new char[]{';'});
				for (int i = 0; i < _excludeFolders.Length; i++)
				{
					execlFolders = execlFolders + _excludeFolders[i] + ";";
				}
				execlFolders = execlFolders.TrimEnd(new char[]{';'});
				dbRow["MESSAGECLASSES"] = msgClasses;
				dbRow["EXCLUDEFOLDERS"] = execlFolders;
				return true;
			}
			catch (Exception ex)
			{
				log.Warn("ExpDLConfig.FillRow() ;  " + ex.Message);
				return false;
			}
		}

		public int GID
		{
			get
			{
				return _gid;
			}
			set
			{
				_gid = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public int JOBID
		{
			get
			{
				return _jobid;
			}
			set
			{
				_jobid = value;
			}
		}

		public long MinimalSize
		{
			get
			{
				return _minSize;
			}
			set
			{
				_minSize = value;
			}
		}

		public int MinimalDate
		{
			get
			{
				return _minDate;
			}
			set
			{
				_minDate = value;
			}
		}

		/// <summary>
		/// Any nonzero stored value reads as true, and the setter writes only 1 or 0. The other
		/// bool flag properties below follow the same rule.
		/// </summary>
		public bool Enabled
		{
			get
			{
				if (_enabled == 0)
					return false;
				else
					return true;
			}
			set
			{
				if (value)
					_enabled = 1;
				else
					_enabled = 0;
			}
		}

		public bool BodyAsContent
		{
			get
			{
				if (_bodyAsContent == 0)
					return false;
				else
					return true;
			}
			set
			{
				if (value)
					_bodyAsContent = 1;
				else
					_bodyAsContent = 0;
			}
		}

		public bool Unread
		{
			get
			{
				if (_unread == 0)
					return false;
				else
					return true;
			}
			set
			{
				if (value)
					_unread = 1;
				else
					_unread = 0;
			}
		}

		public bool ExcludeInbox
		{
			get
			{
				if (_excludeInbox == 0)
					return false;
				else
					return true;
			}
			set
			{
				if (value)
					_excludeInbox = 1;
				else
					_excludeInbox = 0;
			}
		}

		public bool ExcludeOutbox
		{
			get
			{
				if (_excludeOutbox == 0)
					return false;
				else
					return true;
			}
			set
			{
				if (value)
					_excludeOutbox = 1;
				else
					_excludeOutbox = 0;
			}
		}

		public bool ExcludeSent
		{
			get
			{
				if (_excludeSent == 0)
					return false;
				else
					return true;
			}
			set
			{
				if (value)
					_excludeSent = 1;
				else
					_excludeSent = 0;
			}
		}

		public bool ExcludeDeleted
		{
			get
			{
				if (_excludeDeleted == 0)
					return false;
				else
					return true;
			}
			set
			{
				if (value)
					_excludeDeleted = 1;
				else
					_excludeDeleted = 0;
			}
		}

		/// <summary>
		/// The array is handed out and kept by reference, so changing its elements changes this
		/// config. Setting null makes FillRow fail and return false.
		/// </summary>
		public string[] ExcludeFolders
		{
			get
			{
				return _excludeFolders;
			}
			set
			{
				_excludeFolders = value;
			}
		}

		public string[] MessageClasses
		{
			get
			{
				return _messageClasses;
			}
			set
			{
				_messageClasses = value;
			}
		}

		public string OtherCriteria
		{
			get
			{
				return _otherCriteria;
			}
			set
			{
				_otherCriteria = value;
			}
		}
	}
}
