/*
 * Flat serializable summary of a user with plain fields: id, names, mail, description, a guid kept
 * as text, deletion state, a member level and a non-nullable tenant id. It does not derive from
 * PrincipalInfo. Instances are either filled directly or produced by FromUserDetails, which copies
 * the matching fields from a UserDetails and supplies fixed values where the source has no value
 * or no counterpart.
 */
using System;
using System.Runtime.Serialization;
namespace Nornenia.API {
    [DataContract, System.Diagnostics.DebuggerDisplay("User {DisplayName}{Id}/{TenantId}")]
    public class UserInfo {
        private int _id;
        private string _name;
        private string _displayName;
        private string _eMail;
        private string _description;
        private string _userGuid;
        private UserDeletionState _deleted;
        private int _memberLevel;
        private int _tenantId;
        /// <summary>
        /// Plain [DataMember] keeps EmitDefaultValue at its default of true, so every member here,
        /// including null strings and zero numbers, is written when serialized, unlike in the
        /// PrincipalInfo family.
        /// </summary>
        [DataMember]
        public int Id {
            get {
                return _id;
            }
            set {
                _id = value;
            }
        }
        [DataMember]
        public string Name {
            get {
                return _name;
            }
            set {
                _name = value;
            }
        }
        [DataMember]
        public string DisplayName {
            get {
                return _displayName;
            }
            set {
                _displayName = value;
            }
        }
        [DataMember]
        public string EMail {
            get {
                return _eMail;
            }
            set {
                _eMail = value;
            }
        }
        [DataMember]
        public string Description {
            get {
                return _description;
            }
            set {
                _description = value;
            }
        }
        [DataMember]
        public string UserGuid {
            get {
                return _userGuid;
            }
            set {
                _userGuid = value;
            }
        }
        [DataMember]
        public UserDeletionState Deleted {
            get {
                return _deleted;
            }
            set {
                _deleted = value;
            }
        }
        [DataMember]
        public int MemberLevel {
            get {
                return _memberLevel;
            }
            set {
                _memberLevel = value;
            }
        }
        [DataMember]
        public int TenantId {
            get {
                return _tenantId;
            }
            set {
                _tenantId = value;
            }
        }
        
        
        /// <summary>
        /// Copies field by field; a null user throws NullReferenceException when Id is read. The
        /// source's Email property maps onto EMail here.
        /// </summary>
        public static UserInfo FromUserDetails(UserDetails user) {
            UserInfo theUserInfo = new UserInfo() {Id = user.Id};
            theUserInfo.Name = user.Name;
            theUserInfo.DisplayName = user.DisplayName;
            theUserInfo.EMail = user.Email;
            theUserInfo.Description = user.Description;
            // A null Guid stays null; otherwise Guid.ToString() gives the hyphenated 36-character
            // form.
            theUserInfo.UserGuid = (user.Guid == null) ? null : ((Guid) user.Guid).ToString();
            // MemberLevel is not read from the source and is 1 for every converted user.
            theUserInfo.MemberLevel = 1;
            theUserInfo.Deleted = user.Deleted;
            // A missing tenant becomes 1: TenantId null gives 1, and TenantId 5 gives 5.
            theUserInfo.TenantId = user.TenantId == null ? 1 : (int) user.TenantId;
            return theUserInfo;
        }
    }
}
