/*
 * Holds the settings of one folder, keyed by URL, with the same size, date, message-class, body,
 * unread and criteria settings as the group config plus a Recursive flag, but no excluded folders
 * or exclude flags. The DataRow constructor reads a stored row and FillRow writes it back; Name
 * and JOBID stay outside the row. Flags are short 0/1 values exposed as bools, and message classes
 * are stored as one ';'-joined string.
 */
using System;
using System.Data;
using log4net;
using workplace.server;

namespace workplace.server.usermodule
{
	[Serializable]
	public class ExpFolderConfig 
	{
		protected string _url;

		protected string _name;

		protected int _jobid;

		protected short _enabled;

		protected long _minSize;

		protected int _minDate;

		protected short _bodyAsContent;

		protected string[] _messageClasses;

		protected short _unread;

		protected string _otherCriteria;

		protected short _recursive;

		/// <summary>
		/// Defaults match the group config's, and Recursive starts off; the URL is kept as given.
		/// </summary>
		public ExpFolderConfig(string URL)
		{
			_url = URL;
			_jobid = -1;
			_enabled = 0;
			_minSize = 100;
			_minDate = 10;
			_bodyAsContent = 1;
			_unread = 1;
			_otherCriteria = "";
			_messageClasses = new string[0];
			_recursive = 0;
		}

		public ExpFolderConfig(DataRow dbRow)
		{
			try
			{
				// URL is read with ToString, so a DBNull gives "", while the cast columns below
				// throw on DBNull. A throw is logged as an error and rethrown with its stack
				// intact.
				_url = dbRow["URL"].ToString();
				_enabled = (short) dbRow["ENABLED"];
				_minSize = (long) dbRow["MINIMALSIZE"];
				_minDate = (int) dbRow["MINIMALDATE"];
				_bodyAsContent = (short) dbRow["BODYASCONTENT"];
				_unread = (short) dbRow["UNREAD"];
				_otherCriteria = dbRow["OTHERCRITERIA"].ToString();
				_recursive = (short) dbRow["RECURSIVE"];
				string msgClass = dbRow["MESSAGECLASSES"].ToString();
				// Without this check, "" would split into one empty class instead of none.
				if (msgClass != "")
				{
					char[] splitOn = {';'};
					_messageClasses = msgClass.Split(splitOn);
				}
				else
				{
					_messageClasses = new string[0];
				}
			}
			catch (Exception ex)
			{
				log.Error("ExpFolderFullConfig.ctor(DataRow);  " + ex.Message);
				throw;
			}
		}

		private static readonly ILog log = LogManager.GetLogger("UserModule.ExpFolderFullConfig.ctor");

		/// <summary>
		/// Trailing ';' is trimmed after joining, e.g. {"A","B"} gives "A;B". On failure it logs
		/// the full exception text and returns false, leaving the row possibly partly written.
		/// </summary>
		public bool FillRow(ref DataRow dbRow)
		{
			try
			{
				dbRow["URL"] = _url;
				dbRow["ENABLED"] = _enabled;
				dbRow["MINIMALSIZE"] = _minSize;
				dbRow["MINIMALDATE"] = _minDate;
				dbRow["BODYASCONTENT"] = _bodyAsContent;
				dbRow["UNREAD"] = _unread;
				dbRow["OTHERCRITERIA"] = _otherCriteria;
				dbRow["RECURSIVE"] = _recursive;
				string msgClasses = "";
				for (int i = 0; i < _messageClasses.Length; i++)
				{
					msgClasses = msgClasses + _messageClasses[i] + ";";
				}
				msgClasses = msgClasses.TrimEnd(new char[]{';'});
				dbRow["MESSAGECLASSES"] = msgClasses;
				return true;
			}
			catch (Exception ex)
			{
				log.Warn("FillRow(DataRow) : " + ex.ToString());
				return false;
			}
		}

		public string URL
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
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

		/// <summary>
		/// Stored in the RECURSIVE column as 1 or 0, and any nonzero value reads as true.
		/// </summary>
		public bool Recursive
		{
			get
			{
				if (_recursive == 0)
					return false;
				else
					return true; 
			}
			set
			{
				if (value)
					_recursive = 1;
				else
					_recursive = 0;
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
	}
}
