/*
 * Serializable data-contract record for a user principal. It extends the shared PrincipalInfo
 * fields with description, mail, full, first and last names, custom name/value properties,
 * directory path and identifiers, the time of the last AD update and an attached
 * UserLocalLoginInfo. The constructor sets the type to User and starts with an empty property
 * list. UserInfo.FromUserDetails later copies selected fields of this record into a flatter shape.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Nornenia.API {
    [DataContract()
    , DebuggerDisplay("UserDetails DisplayName={DisplayName}, Id={Id}, PrincipalSource={PrincipalSource}, TenantId={TenantId}")]
    public class UserDetails : PrincipalInfo {
        private string _description;
        private string _email;
        private List<NameValueEx> _customProperties;
        private string _fullName;
        private string _firstName;
        private string _lastName;
        private string _ldapPath;
        private Guid? _guid;
        private string _sid;
        private DateTime _lastAdUpdate;
        private UserLocalLoginInfo _externalInfo;
        /// <summary>
        /// As with groups, these defaults hold only for instances created with new; a deserializer
        /// that skips constructors leaves CustomProperties null when that member was not sent.
        /// </summary>
        public UserDetails() {
            this.PrincipalType = PrincipalType.User;
            this.CustomProperties = new List<NameValueEx>();
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string Description {
            get { return this._description; }
            set { this._description = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string Email {
            get { return this._email; }
            set { this._email = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public List<NameValueEx> CustomProperties {
            get { return this._customProperties; }
            set { this._customProperties = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string FullName {
            get { return this._fullName; }
            set { this._fullName = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string FirstName {
            get { return this._firstName; }
            set { this._firstName = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string LastName {
            get { return this._lastName; }
            set { this._lastName = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string LdapPath {
            get { return this._ldapPath; }
            set { this._ldapPath = value; }
        }
        /// <summary>
        /// A null Guid is left out when serialized; UserInfo.FromUserDetails turns null into a null
        /// UserGuid string and any other value into the default Guid.ToString text.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public Guid? Guid {
            get { return this._guid; }
            set { this._guid = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string Sid {
            get { return this._sid; }
            set { this._sid = value; }
        }
        /// <summary>
        /// An unset value is DateTime.MinValue, the type default, which EmitDefaultValue = false
        /// leaves out of the serialized form.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public DateTime LastAdUpdate {
            get { return this._lastAdUpdate; }
            set { this._lastAdUpdate = value; }
        }

        /// <summary>
        /// Serialized only when not null; nothing in this record assigns it, so it stays null until
        /// a caller sets it.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public UserLocalLoginInfo ExternalInfo {
            get { return _externalInfo; }
            set { _externalInfo = value; }
        }
    }
}
