/*
 * Base data contract shared by user and group records: an id, names, principal type and source,
 * deletion state, an optional tenant, a hidden flag, and fixed names of well-known principals. Its
 * static helpers work only on strings. One classifies a principal's source from its type,
 * directory guid and fully qualified name, two others strip or rearrange the part around '@', and
 * the tenant-administrator helpers build names from a zero-padded tenant number. The source check
 * (when no guid is given) and two of the tenant-admin helpers read a suffix from
 * TenantCache.Current, so that cache must be reachable when they run.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;
namespace Nornenia.API {
    [DataContract(), DebuggerDisplay("PrincipalInfo PrincipalType={PrincipalType}, DisplayName={DisplayName}, Id={Id}, PrincipalSource={PrincipalSource}, TenantId={TenantId}")]
    public partial class PrincipalInfo : IPrincipalInfo {
        private int _id;
        private string _name;
        private string _displayName;
        private PrincipalType _principalType;
        private PrincipalSource _principalSource;
        private UserDeletionState _deleted;
        private int? _tenantId;
        private bool _hidden;
        public const string RootGroup = "ROOTGROUP";
        public const string NorneniaWorld = "NORNENIA_world";
        public const string SysConverterUserName = "sysconverter@ip";
        public const string SysRelocationUserName = "sysrelocation@ip";
        public const string SysColdUserName = "syscold@ip";
        public const string SysContentServerUserName = "syscontentserver@ip";
        public const string SysJobsUserName = "sysjobs@ip";
        public const string SysFulltextUserName = "sysfulltext@ip";
        public const string SysCloudName = "syscloud@ip";
        /// <summary>
        /// As in the derived records, EmitDefaultValue = false leaves an Id of 0, null strings, a
        /// null TenantId and a false Hidden out of the serialized form.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public int Id {
            get { return this._id; }
            set { this._id = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string Name {
            get { return this._name; }
            set { this._name = value; }
        }
        /// <summary>
        /// 用于显示给用户看的名称。
        /// 
        /// 在目前的情况下，本属性一般情况下为用户的名称。
        /// 并不是EMail，更不是所谓的DisplayName
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string DisplayName {
            get { return this._displayName; }
            set { this._displayName = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public PrincipalType PrincipalType {
            get { return this._principalType; }
            set { this._principalType = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public PrincipalSource PrincipalSource {
            get { return this._principalSource; }
            set { this._principalSource = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public UserDeletionState Deleted {
            get { return this._deleted; }
            set { this._deleted = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public int? TenantId {
            get { return this._tenantId; }
            set { this._tenantId = value; }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public bool Hidden {
            get { return this._hidden; }
            set { this._hidden = value; }
        }
        /// <summary>
        /// Decides the source by checking, in order, for a non-empty guid (AD) and then for known
        /// local endings on the fqdn (inPoint); what happens when neither matches depends on the
        /// type. A PrincipalType other than User or Group returns NotSet without looking at guid or
        /// fqdn.
        /// </summary>
        public static PrincipalSource GetPrincipalSource(PrincipalType principalType, string guid, string fqdn) {
            PrincipalSource source = PrincipalSource.NotSet;
            if ((principalType == PrincipalType.User)) {
                if (((guid != null) 
                            && (guid != string.Empty))) {
                    source = PrincipalSource.AD;
                }
                else {
                    // Users without a guid are inPoint when the fqdn ends with the tenant cache
                    // suffix or with "@Ns"; any other ending, or a null fqdn, falls through to
                    // External. Example: guid null and fqdn "x@Ns" gives inPoint.
                    if (((fqdn != null) && fqdn.EndsWith(TenantCache.Current.UserDisplayNameSuffix))) {
                    
                        source = PrincipalSource.inPoint; }
                    else  if (((fqdn != null) && fqdn.EndsWith("@Ns"))) {
                    
                        source = PrincipalSource.inPoint; }
                    else {
                        source = PrincipalSource.External;
                    }
                }
            }
            else if ((principalType == PrincipalType.Group)) {
                if (((guid != null) 
                            && (guid != string.Empty))) {
                    source = PrincipalSource.AD;
                }
                else {
                    // Unlike users, a group without a guid has no External fallback: an fqdn that
                    // ends neither with the tenant suffix nor with "@LocalGroup", or a null fqdn,
                    // throws ApplicationException.
                    if (((fqdn != null) 
                                && fqdn.EndsWith(TenantCache.Current.UserDisplayNameSuffix))) {
                        source = PrincipalSource.inPoint;
                    }
                    else if (((fqdn != null) 
                                && fqdn.EndsWith("@LocalGroup"))) {
                        source = PrincipalSource.inPoint;
                    }
                    else {
                        throw new ApplicationException(("无效的组FQDN:" + (fqdn + ", 请检查Group 的BuiltIn属性是否设置正确.")));
                    }
                }
            }
            return source;
        }
        public static string GetFqdnWithoutDomain(string fqdn) {
            if ((fqdn == null)) {
                return null;
            }
            int idx = fqdn.IndexOf('@');
            if ((idx >= 0)) {
                return fqdn.Substring(0, idx);
            }
            return fqdn;
        }

        public static string GetDownLevelLoginNameFromFqdn(string fqdn) {
            string[] parts = fqdn?.ToLower().Split('@');
            if (parts == null)
            {
                throw new ArgumentNullException("fqdn");
            }

            if ((parts.Length != 2)) {
                throw new ArgumentException(("fqdn" + (fqdn + ", pattern example:mydocs@dc01.corp.example")));
            }
            return ((parts[1] + "/") 
                        + parts[0]);
        }

        public static string TenantAdminGroupName(int tenantId) {
            // Pads the tenant number to at least three digits: 7 gives
            // "TENANT_ADMINISTRATORS_007_group", 1234 keeps all four digits, and -5 gives "-005".
            return ("TENANT_ADMINISTRATORS_" + (tenantId.ToString("000") + "_group"));
        }
        public static string TenantAdminGroupFqdn(int tenantId) {
            // Lowercases the admin group name before appending the tenant cache suffix, so tenant
            // 7 becomes "tenant_administrators_007_group" followed by that suffix.
            return (TenantAdminGroupName(tenantId).ToLower()
                        + TenantCache.Current.UserDisplayNameSuffix);
        }

        public static string TenantAdminUserName(int tenantId) {
            // Builds the same string as TenantAdminGroupFqdn for the same tenant id.
            return (TenantAdminGroupName(tenantId).ToLower()
                        + TenantCache.Current.UserDisplayNameSuffix);
        }
    }
}
