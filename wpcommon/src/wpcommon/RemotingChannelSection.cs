/*
 * Defines the configuration section named nornenia.remotingchannel. It maps attributes for channel
 * type, security flag, port, impersonation level, address, server name and protection level, plus
 * collections of user and server names, onto typed properties. Each property reads and writes the
 * section's indexer by attribute name and casts the stored value to its type.
 */
using System.Configuration;
using System.Security.Principal;
using System.Net.Security;

namespace wpcommon
{
	public class RemotingChannelSection : ConfigurationSection
	{
		/// <summary>
		/// RemotingConfigurationManager passes this name to ConfigurationManager.GetSection.
		/// </summary>
		public static string SectionName
		{
			get { return "nornenia.remotingchannel"; }
		}

		[ConfigurationProperty("ChannelType", IsRequired = true, DefaultValue = ChannelType.Http)]
		public ChannelType ChannelType
		{
			get { return (ChannelType)this[@"ChannelType"]; }
			set { this[@"ChannelType"] = value; }
		}

		[ConfigurationProperty("Secure", IsRequired = true, DefaultValue = false)]
		public bool Secure
		{
			get { return (bool)this[@"Secure"]; }
			set { this[@"Secure"] = value; }
		}

		[ConfigurationProperty("Port", IsRequired = true, DefaultValue = 4022)]
		public int Port
		{
			get { return (int)this[@"Port"]; }
			set { this[@"Port"] = value; }
		}

		/// <summary>
		/// This setting is optional and falls back to Impersonation when it is absent.
		/// </summary>
		[ConfigurationProperty("ImpersonationLevel", IsRequired = false, DefaultValue = TokenImpersonationLevel.Impersonation)]
		public TokenImpersonationLevel ImpersonationLevel
		{
			get { return (TokenImpersonationLevel)this[@"ImpersonationLevel"]; }
			set { this[@"ImpersonationLevel"] = value; }
		}
	
		[ConfigurationProperty("RemotingAddress", IsRequired = true, DefaultValue = "localhost")]
		public string RemotingAddress
		{
			get { return (string)this[@"RemotingAddress"]; }
			set { this[@"RemotingAddress"] = value; }
		}

		/// <summary>
		/// When omitted, the server name is WfeRemoting.
		/// </summary>
		[ConfigurationProperty("ServerName", IsRequired = false, DefaultValue = "WfeRemoting")]
		public string ServerName
		{
			get { return (string)this[@"ServerName"]; }
			set { this[@"ServerName"] = value; }
		}

		[ConfigurationCollection(typeof(UserCollection))]
		[ConfigurationProperty("Users", IsRequired = false, IsDefaultCollection = true)]
		public UserCollection Users
		{
			// Users holds UserName elements, which the collection keys by their Name.
			get { return (UserCollection)this[@"Users"]; }
			set { this[@"Users"] = value; }
		}

		[ConfigurationProperty("Servers", IsRequired = false, IsDefaultCollection = true)]
		[ConfigurationCollection(typeof(UserCollection))]
		public ServerCollection Servers
		{
			// Servers holds ServerName elements, which the collection keys by their Name.
			get { return ((ServerCollection)(base[@"Servers"])); }
			set { base[@"Servers"] = value; }
		}

		/// <summary>
		/// This setting is optional and defaults to ProtectionLevel.None.
		/// </summary>
		[ConfigurationProperty("ProtectionLevel", IsRequired = false, DefaultValue = ProtectionLevel.None)]
		public ProtectionLevel ProtectionLevel
		{
			get { return (ProtectionLevel)base[@"ProtectionLevel"]; }
			set { base[@"ProtectionLevel"] = value; }
		}
	}
}
