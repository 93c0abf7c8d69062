/*
 * Serializable data-contract record for a group principal, adding group-only fields to the shared
 * ones inherited from PrincipalInfo: name, description, mail, custom name/value properties,
 * directory path, identifiers, a predefined flag and an owner user id. The constructor sets the
 * principal type to Group and supplies an empty property list. The single static helper builds a
 * tenant-scoped name string for ordinary local groups and rejects any other group.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Nornenia.API {

    /// <summary>
    /// Every member below uses EmitDefaultValue = false, so null strings, a null Guid, a false
    /// Predefined and an OwnerUserId of 0 are left out of the serialized form and read back as
    /// those same defaults.
    /// </summary>
    [DataContract()]
    [DebuggerDisplay("GroupDetails DisplayName={DisplayName}, Id={Id}, PrincipalSource={PrincipalSource}, TenantId={TenantId}")]
    public class GroupDetails : PrincipalInfo {
        private string _groupName;
        private string _description;
        private string _email;
        private List<NameValueEx> _customProperties;
        private string _ldapPath;
        private Guid? _guid;
        private string _sid;
        private bool _predefined;
        private int _ownerUserId;
        /// <summary>
        /// These defaults apply only to objects built with new. DataContractSerializer creates
        /// instances without running constructors, so a deserialized group has whatever
        /// PrincipalType the payload carried and a null CustomProperties when that member was
        /// absent.
        /// </summary>
        public GroupDetails() {
            this.PrincipalType = PrincipalType.Group;
            this.CustomProperties = new List<NameValueEx>();
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string GroupName {
            get { return this._groupName; }
            set { this._groupName = value; }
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
        public string LdapPath {
            get { return this._ldapPath; }
            set { this._ldapPath = value; }
        }

			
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

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public bool Predefined {
            get { return this._predefined; }
            set { this._predefined = value; }
        }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public int OwnerUserId {
            get { return this._ownerUserId; }
            set { this._ownerUserId = value; }
        }
        /// <summary>
        /// inPoint中，组的唯一性是依赖组名&租户来维持的，本方法连同组名进行计算服务器端存储，
        /// 以便提高查询性能。
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public static string GetCalculatedFQDN(GroupDetails group) {
            // Precondition: only groups whose source is inPoint and that are neither Predefined
            // nor Hidden get a name. AD or External groups, predefined ones and hidden ones throw
            // ApplicationException, and a null group throws NullReferenceException on the first
            // property read.
            if (((group.PrincipalSource != PrincipalSource.inPoint) 
                        || (group.Predefined || group.Hidden))) {
                throw new ApplicationException(("此方法仅用于普通本地组(非predefined,非Hidden),群组名为" + (group.GroupName + "不符合调用条件")));
            }

            return String.Format("{0}@LocalGroup.{1}.inpoint.local", group.GroupName, group.TenantId);
        }
    }
}
