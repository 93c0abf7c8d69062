/*
 * Gives static, read-only access to the remoting section in the application configuration. The
 * section is read once, on first access to any property, through ensureInitialized, and is then
 * cached in a static field. Each property returns one setting, and Users and Servers copy their
 * collections into arrays of names.
 */
using log4net;
using System.Net.Security;
using System.Security.Principal;
using System.Configuration;
using System.Collections.Generic;

namespace wpcommon
{
	public class RemotingConfigurationManager
	{
		private static readonly ILog log = log4net.LogManager.GetLogger("RemotingConfigurationManager");

		static RemotingChannelSection remotingProperties;

		static bool initialized = false;
		static void initialize()
		{
			// GetSection returns null when the section is not declared. In that case each property
			// below throws when it dereferences remotingProperties.
			remotingProperties = (RemotingChannelSection)ConfigurationManager.GetSection(RemotingChannelSection.SectionName);
			// The flag is set only after GetSection returns, so if reading throws, the next access
			// tries again.
			initialized = true;
		}
		static void ensureInitialized()
		{
			if (!initialized) initialize();
		}

		public static bool Secure
		{
			get
			{
				ensureInitialized(); 
				return remotingProperties.Secure;
			}
		}

		public static TokenImpersonationLevel ImpersonationLevel
		{
			get
			{
				ensureInitialized(); 
				return remotingProperties.ImpersonationLevel;
			}
		}

		public static string RemotingAddress
		{
			get
			{
				ensureInitialized(); 
				return remotingProperties.RemotingAddress;
			}
		}

		public static ChannelType ChannelType
		{
			get
			{
				ensureInitialized(); 
				return remotingProperties.ChannelType;
			}
		}

		public static string[] Users
		{
			get 
			{
				ensureInitialized(); 
				// A new array is built on every call, in collection order. An empty collection
				// gives an empty array.
				List<string> ret = new List<string>();
				foreach (UserName user in remotingProperties.Users)
				{
					ret.Add(user.Name);
				}
				return ret.ToArray();
			}
		}

		public static string[] Servers
		{
			get
			{
				ensureInitialized(); 
				List<string> ret = new List<string>();
				// Same flattening as Users, producing the configured server names in order.
				foreach (ServerName user in remotingProperties.Servers)
				{
					ret.Add(user.Name);
				}
				return ret.ToArray();
			}
		}

		public static string ServerName
		{
			get
			{
				ensureInitialized(); 
				return remotingProperties.ServerName;
			}
		}

		public static int Port
		{
			get
			{
				ensureInitialized(); 
				return remotingProperties.Port;
			}
		}

		public static ProtectionLevel ProtectionLevel
		{
			get
			{
				ensureInitialized(); 
				return remotingProperties.ProtectionLevel;
			}
		}
	}
}
