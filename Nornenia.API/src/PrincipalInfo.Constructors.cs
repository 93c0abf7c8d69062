namespace Nornenia.API {
    // NorneniaWCF's UserAdminListUsers/UserAdminListGroups return the
    // search results of the user module, which are IPrincipalInfo, as plain PrincipalInfo).
    public partial class PrincipalInfo {
        public PrincipalInfo() {
        }

        /// <summary>Copy of the common principal data of any principal (user or group details).</summary>
        public PrincipalInfo(IPrincipalInfo principal) {
            if (principal == null)
                return;
            this._id = principal.Id;
            this._name = principal.Name;
            this._displayName = principal.DisplayName;
            this._principalType = principal.PrincipalType;
            this._principalSource = principal.PrincipalSource;
            this._deleted = principal.Deleted;
            this._tenantId = principal.TenantId;
            this._hidden = principal.Hidden;
        }
    }
}
