/*
 * Holds all authentication settings in one root object, and every provider property on it is
 * initialised, so a root created with no further input has no null provider objects. Each login
 * provider or service client has its own class. Most of these classes expose IsValid, which
 * returns true at once when the provider is disabled and otherwise throws an ArgumentException or
 * ArgumentNullException naming the first required value that is missing. URL properties on the
 * root are lowercased as they are set. The local, domain and Windows providers share the shape of
 * their two-factor settings through TwoFactorAuthenticationConfig.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace inPoint.Web.Common.Config
{
    /// <summary>
    /// Root of the authentication settings; because every provider property starts as a new
    /// instance, code can read values such as Google.Enabled without null checks unless a setter
    /// has assigned null.
    /// </summary>
    public class AuthenticationConfig
    {
        /// <summary>
        /// Backing fields for the URL properties below; each holds the lowercased form of what was
        /// assigned, or null.
        /// </summary>
        private string _authority;
        private string _redirectUrl;
        private string _redirectUrlSwagger;
        private string _logoutRedirectUrl;
        private string _loginRedirectUrl;
        private string _setPasswordRedirectUrl;

        public LocalAuthenticationConfig Local { get; set; } = new LocalAuthenticationConfig();

        public DomainAuthenticationConfig Domain { get; set; } = new DomainAuthenticationConfig();
        public WindowsAuthenticationConfig Windows { get; set; } = new WindowsAuthenticationConfig();
        public GoogleAuthenticationConfig Google { get; set; } = new GoogleAuthenticationConfig();

        public MicrosoftAuthenticationConfig Microsoft { get; set; } =
            new MicrosoftAuthenticationConfig();

        public AzureAuthenticationConfig Azure { get; set; } = new AzureAuthenticationConfig();

        public SalesforceAuthenticationConfig Salesforce { get; set; } =
            new SalesforceAuthenticationConfig();

        public MultiUserAuthenticationConfig MultiUser { get; set; } = new MultiUserAuthenticationConfig();

        public HttpImpersonationAuthenticationConfig HttpImpersonation { get; set; } = new HttpImpersonationAuthenticationConfig();
        public SecureParamsImpersonationAuthenticationConfig SecureParamsImpersonation { get; set; } = new SecureParamsImpersonationAuthenticationConfig();

        public ApiAuthenticationConfig ApiAuthentication { get; set; } = new ApiAuthenticationConfig();
        public IPWorkflowAuthenticationConfig IPWorkflow { get; set; } = new IPWorkflowAuthenticationConfig();
        public IPWebdavAuthenticationConfig IPWebdav { get; set; } = new IPWebdavAuthenticationConfig();

        public string Authority {
            get => _authority; set => _authority = value?.ToLowerInvariant();
        }

        public string RedirectUrl {
            get => _redirectUrl; set => _redirectUrl = value?.ToLowerInvariant();
        }

        public string RedirectUrlSwagger {
            get => _redirectUrlSwagger; set => _redirectUrlSwagger = value?.ToLowerInvariant();
        }

        public string LogoutRedirectUrl {
            get => _logoutRedirectUrl; set => _logoutRedirectUrl = value?.ToLowerInvariant();
        }

        public bool AutomaticRedirectAfterLogout { get; set; } = false;

        public string LoginRedirectUrl {
            get => _loginRedirectUrl; set => _loginRedirectUrl = value?.ToLowerInvariant();
        }

        public bool AutomaticRedirectAfterLogin { get; set; } = false;

        public string SetPasswordRedirectUrl {
            get => _setPasswordRedirectUrl; set => _setPasswordRedirectUrl = value?.ToLowerInvariant();
        }
        public bool AutomaticRedirectAfterSetPassword { get; set; } = false;
        public bool ForceLogin { get; set; }
        public bool UseCustomAuthHeader { get; set; } = false;
    }

    [ExcludeFromCodeCoverage]
    public class AzureAuthenticationConfig
    {
        public bool Enabled { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// Returns true immediately when disabled, so ClientId and ClientSecret are required only
        /// once Enabled is set. IsNullOrWhiteSpace rejects null, empty text and blanks such as " ".
        /// ClientId is checked first, so when both are missing only ClientId is reported.
        /// </summary>
        public bool IsValid()
        {
            if (!Enabled) return true;
            if (string.IsNullOrWhiteSpace(ClientId)) throw new ArgumentException($"{nameof(AzureAuthenticationConfig)}.{nameof(ClientId)} is required!", nameof(ClientId));
            if (string.IsNullOrWhiteSpace(ClientSecret)) throw new ArgumentException($"{nameof(AzureAuthenticationConfig)}.{nameof(ClientSecret)} is required!", nameof(ClientSecret));
            return false;
        }
    }

    [ExcludeFromCodeCoverage]
    public class DomainAuthenticationConfig
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// Starts true even while Domain itself is disabled.
        /// </summary>
        public bool ValidateUserPrincipal { get; set; } = true;
        public TwoFactorAuthenticationConfig TwoFactor { get; set; } = new TwoFactorAuthenticationConfig();
    }

    [ExcludeFromCodeCoverage]
    public class GoogleAuthenticationConfig
    {
        public bool Enabled { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// Same checks in the same order as AzureAuthenticationConfig.IsValid, with this class's
        /// name in the message.
        /// </summary>
        public bool IsValid()
        {
            if (!Enabled) return true;
            if (string.IsNullOrWhiteSpace(ClientId)) throw new ArgumentException($"{nameof(GoogleAuthenticationConfig)}.{nameof(ClientId)} is required!", nameof(ClientId));
            if (string.IsNullOrWhiteSpace(ClientSecret)) throw new ArgumentException($"{nameof(GoogleAuthenticationConfig)}.{nameof(ClientSecret)} is required!", nameof(ClientSecret));
            return false;
        }
    }

    [ExcludeFromCodeCoverage]
    public class HttpImpersonationAuthenticationConfig
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// Because this id has a default, an enabled instance passes IsValid once ClientSecret and
        /// HeaderName are set, unless the id is overridden with blank text.
        /// </summary>
        public string ClientId { get; set; } = "inPoint.Web.Server.HttpImpersonation";
        public string ClientSecret { get; set; }
        public List<string> AllowIPs { get; set; } = new List<string>();
        public List<string> AllowIPRanges { get; set; } = new List<string>();
        public string HeaderName { get; set; }


        public bool IsValid()
        {
            if (!Enabled) return true;
            if (string.IsNullOrWhiteSpace(ClientId)) throw new ArgumentException($"{nameof(HttpImpersonationAuthenticationConfig)}.{nameof(ClientId)} is required!", nameof(ClientId));
            if (string.IsNullOrWhiteSpace(ClientSecret)) throw new ArgumentException($"{nameof(HttpImpersonationAuthenticationConfig)}.{nameof(ClientSecret)} is required!", nameof(ClientSecret));
            // Checked last, after both credentials, so a missing header name is reported only when
            // the id and secret are present.
            if (string.IsNullOrWhiteSpace(HeaderName)) throw new ArgumentException($"{nameof(HttpImpersonationAuthenticationConfig)}.{nameof(HeaderName)} is required!", nameof(HeaderName));
            return false;
        }
    }

    [ExcludeFromCodeCoverage]
    public class IPWebdavAuthenticationConfig
    {
        /// <summary>
        /// On by default, unlike most providers, so IsValid throws for a default instance until
        /// RedirectUrl is set.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public string ClientId { get; set; } = "inPoint.WebDAV";
        /// <summary>
        /// Evaluates to 604800 seconds.
        /// </summary>
        public int AccessTokenLifetime { get; set; } = 7 * 24 * 3600; // 1 week
        public string RedirectUrl { get; set; }

        /// <summary>
        /// Rejects only null, unlike the whitespace checks in the other validators, so an empty
        /// RedirectUrl string passes. The exception's parameter name is the property name.
        /// </summary>
        public bool IsValid()
        {
            if (!Enabled) return true;
            if (ClientId == null) throw new ArgumentNullException(nameof(ClientId));
            if (RedirectUrl == null) throw new ArgumentNullException(nameof(RedirectUrl));
            return false;
        }
    }

    [ExcludeFromCodeCoverage]
    public class IPWorkflowAuthenticationConfig
    {
        /// <summary>
        /// Off by default, so none of the IsValid checks run until Enabled is set.
        /// </summary>
        public bool Enabled { get; set; } = false;
        public string ClientId { get; set; } = "inPoint.WF";
        public string ClientSecret { get; set; }
        public int AccessTokenLifetime { get; set; } = 3600; // 1 hour
        public Uri RedirectUrl { get; set; }

        /// <summary>
        /// Null checks only; the id default satisfies them, leaving ClientSecret and RedirectUrl as
        /// the values that must be configured.
        /// </summary>
        public bool IsValid()
        {
            if (!Enabled) return true;
            if (ClientId == null) throw new ArgumentNullException(nameof(ClientId));
            if (ClientSecret == null) throw new ArgumentNullException(nameof(ClientSecret));
            if (RedirectUrl == null) throw new ArgumentNullException(nameof(RedirectUrl));
            return false;
        }
    }

    [ExcludeFromCodeCoverage]
    public class LocalAuthenticationConfig
    {
        public bool Enabled { get; set; } = false;
        public bool AllowRememberLogin { get; set; } = true;
        /// <summary>
        /// Defaults give 30 remembered days, five failed attempts and a five-minute lockout.
        /// </summary>
        public int RememberLoginDays { get; set; } = 30;
        public int MaxFailedAccessAttempts { get; set; } = 5;
        public int DefaultLockoutMins { get; set; } = 5;
        public TwoFactorAuthenticationConfig TwoFactor { get; set; } = new TwoFactorAuthenticationConfig();

        /// <summary>
        /// This initializer repeats PasswordOptions' own defaults, so the result equals a plain new
        /// PasswordOptions(). Changing a default in only one of the two places makes them differ.
        /// </summary>
        public PasswordOptions Password { get; set; } = new PasswordOptions
        {
            RequireDigit = true,
            RequiredLength = 8,
            RequireNonAlphanumeric = true,
            RequireUppercase = true,
            RequireLowercase = true
        };
    }

    /// <summary>
    /// By default all four character-class flags are true and RequiredLength is 8.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PasswordOptions
    {
        public bool RequireDigit { get; set; } = true;
        public int RequiredLength { get; set; } = 8;
        public bool RequireNonAlphanumeric { get; set; } = true;
        public bool RequireUppercase { get; set; } = true;
        public bool RequireLowercase { get; set; } = true;
    }

    [ExcludeFromCodeCoverage]
    public class MicrosoftAuthenticationConfig
    {
        public bool Enabled { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// Same checks in the same order as the Azure and Google validators.
        /// </summary>
        public bool IsValid()
        {
            if (!Enabled) return true;
            if (string.IsNullOrWhiteSpace(ClientId)) throw new ArgumentException($"{nameof(MicrosoftAuthenticationConfig)}.{nameof(ClientId)} is required!", nameof(ClientId));
            if (string.IsNullOrWhiteSpace(ClientSecret)) throw new ArgumentException($"{nameof(MicrosoftAuthenticationConfig)}.{nameof(ClientSecret)} is required!", nameof(ClientSecret));
            return false;
        }
    }

    [ExcludeFromCodeCoverage]
    public class MultiUserAuthenticationConfig
    {
        public bool Enabled { get; set; }
        public MultiUserTargetUser[] TargetUsers { get; set; }

        /// <summary>
        /// Checks only that at least one target exists; a null array and an empty array both throw.
        /// The entries themselves are not examined here.
        /// </summary>
        public bool IsValid()
        {
            if (!Enabled) return true;
            if (TargetUsers == null || TargetUsers.Length == 0) throw new ArgumentException("Define at least one MultiUserAuthenticationConfig.TargetUsers!", nameof(TargetUsers));
            return true;
        }
    }

    [ExcludeFromCodeCoverage]
    public class MultiUserTargetUser
    {
        /// <summary>
        /// Must be at least 1 for MultiUserTargetUser.IsValid, so the unset value 0 fails.
        /// </summary>
        public int User { get; set; }
        public int[] Groups { get; set; }
        public bool DistinctGroup { get; set; }
        /// <summary>
        /// The default 2 is the smallest value IsValid accepts.
        /// </summary>
        public int RequiredLoginCount { get; set; } = 2;

        /// <summary>
        /// Has no Enabled flag, so the checks run in a fixed order: User, then Groups, then
        /// RequiredLoginCount. For example, User 0 together with null Groups reports only User.
        /// </summary>
        public bool IsValid()
        {
            if (User < 1) throw new ArgumentException($"{nameof(MultiUserTargetUser)}.{nameof(User)} is required!", nameof(User));
            // Null and empty arrays both fail; the group ids themselves are not checked.
            if (Groups == null || Groups.Length == 0) throw new ArgumentException($"At least one {nameof(MultiUserTargetUser)}.{nameof(Groups)} is required!", nameof(Groups));
            if (RequiredLoginCount < 2) throw new ArgumentException($"{nameof(MultiUserTargetUser)}.{nameof(RequiredLoginCount)} must be greater than 1!", nameof(RequiredLoginCount));
            return true;
        }
    }

    [ExcludeFromCodeCoverage]
    public class SalesforceAuthenticationConfig
    {
        public bool Enabled { get; set; }
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        /// <summary>
        /// When unset, this is Production, the enum's zero value.
        /// </summary>
        public SalesforceEnvironment Environment { get; set; }

        /// <summary>
        /// Checks ConsumerKey before ConsumerSecret; Environment is not validated.
        /// </summary>
        public bool IsValid()
        {
            if (!Enabled) return true;
            if (string.IsNullOrWhiteSpace(ConsumerKey)) throw new ArgumentException($"{nameof(SalesforceAuthenticationConfig)}.{nameof(ConsumerKey)} is required!", nameof(ConsumerKey));
            if (string.IsNullOrWhiteSpace(ConsumerSecret)) throw new ArgumentException($"{nameof(SalesforceAuthenticationConfig)}.{nameof(ConsumerSecret)} is required!", nameof(ConsumerSecret));
            return false;
        }
    }

    [ExcludeFromCodeCoverage]
    public class SecureParamsImpersonationAuthenticationConfig
    {
        /// <summary>
        /// Enabled by default while ClientSecret has no default, so IsValid throws for a default
        /// instance until a secret is configured.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public long TimeoutSeconds { get; set; } = 30L;
        public string ClientId { get; set; } = "inPoint.Web.Server.SecureParamsImpersonation";
        public string ClientSecret { get; set; }
        public List<string> AllowIPs { get; set; } = new List<string>();
        public List<string> AllowIPRanges { get; set; } = new List<string>();

        public bool IsValid()
        {
            if (!Enabled) return true;
            if (string.IsNullOrWhiteSpace(ClientId)) throw new ArgumentException($"{nameof(SecureParamsImpersonationAuthenticationConfig)}.{nameof(ClientId)} is required!", nameof(ClientId));
            if (string.IsNullOrWhiteSpace(ClientSecret)) throw new ArgumentException($"{nameof(SecureParamsImpersonationAuthenticationConfig)}.{nameof(ClientSecret)} is required!", nameof(ClientSecret));
            return false;
        }
    }

    [ExcludeFromCodeCoverage]
    public class TwoFactorAuthenticationConfig
    {
        /// <summary>
        /// Authenticator is the only member and has the value 0, so an unset Method already means
        /// Authenticator.
        /// </summary>
        public enum TwoFactorMethod
        {
            Authenticator
        }

        public bool Enabled { get; set; }
        public TwoFactorMethod Method { get; set; }
        public int TotalRecoveryCodes { get; set; } = 5;
        /// <summary>
        /// Both exclusion lists start empty, so nothing is excluded until entries are added.
        /// </summary>
        public List<string> ExcludeIPs { get; set; } = new List<string>();
        public List<string> ExcludeIPRanges { get; set; } = new List<string>();
    }

    [ExcludeFromCodeCoverage]
    public class WindowsAuthenticationConfig
    {
        /// <summary>
        /// Windows login is on by default, while the domain and local providers are not.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public TwoFactorAuthenticationConfig TwoFactor { get; set; } = new TwoFactorAuthenticationConfig();
    }
}
