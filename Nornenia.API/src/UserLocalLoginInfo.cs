/*
 * A plain mutable record of one user's local login data: the user id, the email confirmation flag,
 * lockout settings, the password hash and security stamp, two-factor settings, the count of failed
 * accesses, a login token, and who created the record and when. It has no behaviour, no validation
 * and no serialization attributes. Every value is kept in a private field behind a simple get/set
 * property, so a maintainer can add checks in one place per property.
 */
using System;

namespace Nornenia.API
{
    public class UserLocalLoginInfo
    {
        private int _userId;
        private bool _emailConfirmed;
        private bool _lockoutEnabled;
        /// <summary>
        /// LockoutEnd cannot be null, so a lockout end that is not set reads as DateTime.MinValue.
        /// </summary>
        private DateTime _lockoutEnd;
        private string _passwordHash;
        private string _securityStamp;
        private bool _twoFactorEnabled;
        /// <summary>
        /// No bounds are enforced here, so the count can be set to any int, negative values
        /// included.
        /// </summary>
        private int _accessFailedCount;
        private string _loginToken;
        private int _creatorId;
        private DateTime _creationDate;
        /// <summary>
        /// The recovery codes are kept as a single string, and their format is not defined by this
        /// class.
        /// </summary>
        private string _twoFactorRecoveryCodes;
        private string _twoFactorKey;

        /// <summary>
        /// Every field keeps its default: 0 for the ids and the failure count, false for the flags,
        /// null for the strings, and DateTime.MinValue for both dates.
        /// </summary>
        public UserLocalLoginInfo()
        {
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public bool EmailConfirmed
        {
            get { return _emailConfirmed; }
            set { _emailConfirmed = value; }
        }

        public bool LockoutEnabled
        {
            get { return _lockoutEnabled; }
            set { _lockoutEnabled = value; }
        }

        public DateTime LockoutEnd
        {
            get { return _lockoutEnd; }
            set { _lockoutEnd = value; }
        }

        public string PasswordHash
        {
            get { return _passwordHash; }
            set { _passwordHash = value; }
        }

        public string SecurityStamp
        {
            get { return _securityStamp; }
            set { _securityStamp = value; }
        }

        public bool TwoFactorEnabled
        {
            get { return _twoFactorEnabled; }
            set { _twoFactorEnabled = value; }
        }

        public int AccessFailedCount
        {
            get { return _accessFailedCount; }
            set { _accessFailedCount = value; }
        }

        public string LoginToken
        {
            get { return _loginToken; }
            set { _loginToken = value; }
        }

        public int CreatorId
        {
            get { return _creatorId; }
            set { _creatorId = value; }
        }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        public string TwoFactorRecoveryCodes
        {
            get { return _twoFactorRecoveryCodes; }
            set { _twoFactorRecoveryCodes = value; }
        }

        public string TwoFactorKey
        {
            get { return _twoFactorKey; }
            set { _twoFactorKey = value; }
        }
    }
}
