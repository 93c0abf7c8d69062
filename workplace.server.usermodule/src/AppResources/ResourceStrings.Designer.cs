namespace AppResources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ResourceStrings {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ResourceStrings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringDecoder.DecodeString(5055), typeof(ResourceStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AddRelationException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5126), resourceCulture);
            }
        }
        internal static string audit_ad_fail {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5167), resourceCulture);
            }

        }
        
        internal static string audit_ad_succ {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5194), resourceCulture);
            }
        }
        
        internal static string audit_changepass {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5221), resourceCulture);
            }
        }
        
        internal static string audit_db_fail {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5254), resourceCulture);
            }
        }
        
        internal static string audit_db_succ {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5281), resourceCulture);
            }
        }
        
        internal static string audit_group_add {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5308), resourceCulture);
            }
        }
        
        internal static string audit_group_delete {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5339), resourceCulture);
            }
        }
        
        internal static string audit_group_write {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5376), resourceCulture);
            }
        }
        
        internal static string audit_synchronization_start {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5411), resourceCulture);
            }
        }
        
        internal static string audit_user_add {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5466), resourceCulture);
            }
        }
        
        internal static string audit_user_delete {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5495), resourceCulture);
            }
        }
        
        internal static string audit_user_write {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5530), resourceCulture);
            }
        }
        
        internal static string CouldNotFetchGroupsException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5563), resourceCulture);
            }
        }
        
        internal static string EmptyUsernameException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5620), resourceCulture);
            }
        }

        internal static string FetchingUserIdFailed {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5665), resourceCulture);
            }
        }
        
        internal static string GroupAlreadyExistsException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5706), resourceCulture);
            }
        }
        
        internal static string GroupdAddException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5761), resourceCulture);
            }
        }
        
        internal static string GroupMemberOnlyADException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5798), resourceCulture);
            }
        }
        
        internal static string GroupnameEmptyException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5851), resourceCulture);
            }
        }
        
        internal static string InvalidDatabaseException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5898), resourceCulture);
            }
        }
        
        internal static string InvalidSynchSourceException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(5947), resourceCulture);
            }
        }
        
        internal static string nc_groups {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6002), resourceCulture);
            }
        }
        
        internal static string nc_synch {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6021), resourceCulture);
            }
        }
        
        internal static string nc_useradmin {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6038), resourceCulture);
            }
        }
        
        internal static string nc_users {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6063), resourceCulture);
            }
        }
        
        internal static string OldPassIncorrect {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6080), resourceCulture);
            }
        }
        
        internal static string OldPassIncorrectException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6113), resourceCulture);
            }
        }
        
        internal static string PassWordChangeADException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6164), resourceCulture);
            }
        }
        
        internal static string RemoveRelationException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6215), resourceCulture);
            }
        }
        
        internal static string UserCouldNotBeAddedException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6262), resourceCulture);
            }
        }
        
        internal static string UsernameExistsException {
            get {
                return ResourceManager.GetString(StringDecoder.DecodeString(6319), resourceCulture);
            }
        }
    }
}
