/*
 * Sets up .NET Remoting for the process: Initialized registers either one HTTP channel or a TCP
 * server and client pair, once, guarded by a lock, and Publish exposes types as singleton
 * well-known services. All state lives in static fields shared by Initialized, ShutDown,
 * ConfiguredPort and ConfiguredUrl. For TCP, a nested authorization callback resolves configured
 * client hosts to IP addresses and user names to SIDs when the channel is built, then checks each
 * incoming endpoint and identity against them. CreateCommonSecurityDesc builds a file-rights
 * descriptor from the same name-to-SID mapping. ThreadPoolEventArgs is a separate generic property
 * bag for thread-pool event data.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Security.AccessControl;
using System.Security.Principal;
using log4net;

namespace wpcommon
{
    public partial class RemotingManager
    { 
        #region Data Members
        /// <summary>
        /// Set only after the channels are created, so if channel creation throws the flag stays
        /// false and a later Initialized call tries again.
        /// </summary>
        private static bool IsInitialized = false;
        /// <summary>
        /// In HTTP mode only this channel is set; in TCP mode only the two TCP fields are set.
        /// ShutDown treats null as "not created".
        /// </summary>
        private static HttpChannel _HttpChannel = null;
        private static TcpServerChannel _TcpServerChannel = null;
        private static TcpClientChannel _TcpClientChannel = null;

        /// <summary>
        /// Format strings for the logs: {0} is the client or user name, and {1} is the resolved
        /// address or the exception text.
        /// </summary>
        private const string ClientNameToIPInfoFile = "Allowed client address {0} ({1})";
        private const string ClientNameToIPCouldntOpenFile = "Could not resolve client {0}: {1}";
        private const string UserToSidFileReadError = "Could not resolve user {0}: {1}";
        #endregion Data Members

        #region Constructor
        /// <summary>
        /// Every field and method of the class is static, so an instance carries no state.
        /// </summary>
        public RemotingManager(){}
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// The logger name is a fixed string rather than the type, so log configuration must match
        /// this exact text.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("Wp.Common.RemotingManager.cs");

  /// <summary>
        /// Lock to prevent multiple initializations
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Holds 0 until Initialized runs. ConfiguredPort returns it and ConfiguredUrl appends it.
        /// </summary>
        private static int port = 0;

        /// <summary>
        /// This class will initialize remoting mgr
        /// </summary>
        /// <param name="port">
        /// Value of port over which channel will be established
        /// </param>
        public static void Initialized(int port) 
        {
            // A second concurrent caller waits here and then finds IsInitialized true, so the port
            // it passed is ignored.
            lock (_lock) // Prevent multiple initializations
            {
                if (!IsInitialized)
                {
                    // The port is stored before the channel is built, so it is kept even if
                    // channel creation then throws.
                    RemotingManager.port = port;
                    // Any configured channel type other than Http takes the TCP path.
                    if (RemotingConfigurationManager.ChannelType == ChannelType.Http)
                    {
                        //create  and register channel for hosting objects
                        _HttpChannel = new HttpChannel(port);
                        // The second argument asks Remoting to enforce security on the channel, as
                        // configured.
                        ChannelServices.RegisterChannel(_HttpChannel, RemotingConfigurationManager.Secure);
                    }
                    else
                    {
                        // Builds and registers both TCP channels, including the connection
                        // authorization callback.
                        CreateTcpChannels(port);
                    }
                    // Reached only when channel creation did not throw.
                    IsInitialized = true;
                }
            }
        }

        /// <summary>
        /// Graceful channel unregistration.
        /// </summary>
        public static void ShutDown()
        {
            //Server
            try
            {
                // All three unregistrations share one try block, so a failure on one channel skips
                // the rest and is only logged. The fields and IsInitialized are left unchanged, so
                // a later Initialized call does nothing.
                if (_HttpChannel != null)
                {
                    ChannelServices.UnregisterChannel(_HttpChannel);
                }

                if (_TcpServerChannel != null)
                {
                    ChannelServices.UnregisterChannel(_TcpServerChannel);
                }

                //Client
                if (_TcpClientChannel != null)
                {
                    ChannelServices.UnregisterChannel(_TcpClientChannel);
                }
            }
            catch (Exception err) 
            {
                //all kind of 'channel not disconnected ...' errors
                logger.Error(err.ToString());
            }

        }

        /// <summary>
        /// get previosly configured port number
        /// </summary>
        public static int ConfiguredPort { get { return port; } }

        /// <summary>
        /// get previously configured remoting url Uri
        /// </summary>
        public static string ConfiguredUrl
        {
            get
            {
                // remove ending slashes
                string url = RemotingConfigurationManager.RemotingAddress;
                // An empty configured address makes this index -1 and throws
                // IndexOutOfRangeException.
                if (url[url.Length - 1] == '/' || url[url.Length-1] == '\\')
                {
                    url = url.Remove(url.Length - 1);
                }
                return url + ":" + port;
            }
        }

        /// <summary>
        /// This method allows you to publish a single object or you may supply anew object
        /// 
        /// Use this method only if you wish to publish a singleton object
        /// </summary>
        /// <param name="t"></param>
        public static void Publish(Type t) 
        {
            // The object URI is the type's full name, for example "wpcommon.SomeService", so
            // clients must ask for that exact URI.
            Publish(t, t.FullName, WellKnownObjectMode.Singleton);
        }
        #endregion Public Methods

        #region Helpers
        /// <summary>
        /// Publish an object with remoting
        /// 
        /// NOTE: This version of publish is for SingleCall registrations, as
        /// None of the other Publich methods allow you to specify an objectUri
        /// </summary>
        /// <param name="t"></param>
        /// <param name="objectUri"></param>
        private static void Publish(Type t, string objectUri, WellKnownObjectMode mode)
        {
            // Failures are logged and swallowed, so callers get no signal that registration
            // failed.
            try
            {
                logger.Debug( "RemotingServices.PublishObject(): " + t.ToString() + " : " + objectUri);
                // Only the type is registered here; Remoting creates the instance when the first
                // call arrives.
                RemotingConfiguration.RegisterWellKnownServiceType(t, objectUri, mode);
                logger.Debug( "RemotingServices.PublishObject(): " + t.ToString() + " : " + objectUri + " : OK");
            }
            catch (Exception err)
            {
                logger.Error(
                    "RemotingServices.PublishObject(): " + 
                    t.ToString() + " : " + objectUri + 
                    " : Publish Failed! " + err.Message
                    );
            }
        }

        #region Secureified_TCP_methods
        /// <summary>
        /// Creates clinet and server side TCP channels with the given port
        /// </summary>
        /// <param name="port"></param>
        public static void CreateTcpChannels(int port)
        {
            // Read once, so the server properties, the client properties and both registrations
            // all use the same setting.
            bool secure = RemotingConfigurationManager.Secure;

            BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
            BinaryClientFormatterSinkProvider clientSinkProvider = new BinaryClientFormatterSinkProvider();
            System.Collections.Hashtable properties = new System.Collections.Hashtable();
            System.Collections.Hashtable clientProp = new System.Collections.Hashtable();
            // These keys are the configuration names the TCP channel constructors read from the
            // property table.
            properties["secure"] = secure;
            properties["name"] = RemotingConfigurationManager.ServerName;
            properties["port"] = port;
            // Stores a bool: true when ImpersonationLevel is not the enum's zero value.
            properties["typeFilterLevel"] = (int)RemotingConfigurationManager.ImpersonationLevel != 0;
            // Protection and impersonation levels are passed only for secure channels; otherwise
            // the channels use their defaults.
            if (secure)
            {
                properties["protectionLevel"] = RemotingConfigurationManager.ProtectionLevel;
                clientProp["impersonationLevel"] = RemotingConfigurationManager.ImpersonationLevel;
                clientProp["protectionLevel"] = RemotingConfigurationManager.ProtectionLevel;
            }
            clientProp["secure"] = secure;
            // Full filter level lets the server formatter deserialize any serializable type, not
            // only the Low subset.
            serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
            // The callback constructor resolves every configured host and user right away. A DNS
            // or account lookup failure therefore throws here, before either channel is
            // registered.
            _TcpServerChannel = new TcpServerChannel
                (
                properties,
                serverSinkProvider,
                new ServerConnectAuthenticationCallback(RemotingConfigurationManager.Servers, RemotingConfigurationManager.Users)
                );

            // The client channel carries outgoing calls and uses binary formatting, matching the
            // server side.
            _TcpClientChannel = new TcpClientChannel(clientProp, clientSinkProvider);
            // channel registration should be the last thing in remoting
            // initializaiton method!
            ChannelServices.RegisterChannel(_TcpServerChannel, secure);
            // Both channels are created before either is registered, with the server registered
            // first.
            ChannelServices.RegisterChannel(_TcpClientChannel, secure);
        }

        /// <summary>
        /// Creates security descriptor for the specified users
        /// </summary>
        /// <param name="allowedUsers"></param>
        /// <returns></returns>
        public static CommonSecurityDescriptor CreateCommonSecurityDesc(string[] allowedUsers)
        {
            // The current process user becomes both the descriptor owner and the holder of the
            // first allow entry.
            SecurityIdentifier owner = WindowsIdentity.GetCurrent().User;
            SecurityIdentifier anon = new SecurityIdentifier(WellKnownSidType.NetworkSid, null);
            SecurityIdentifier administartor = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // Not a container and marked as a directory-service object. The group is Builtin
            // Administrators, there is no system ACL, and the discretionary ACL starts empty with
            // capacity 0.
            CommonSecurityDescriptor securityDescriptor =
                new CommonSecurityDescriptor
                (
                    false, true,
                    ControlFlags.None, WindowsIdentity.GetCurrent().User,
                    administartor, //for correct user filtering we should add administrator sid
                    (SystemAcl)null,
                    new DiscretionaryAcl(false, true, 0)
                );

            FileSystemRights adminRights = FileSystemRights.FullControl;
            // Read, write, append, attribute access, execute, read-permissions and synchronize are
            // granted. Delete, change-permissions and take-ownership are not.
            FileSystemRights clientRights = FileSystemRights.ReadData | //allow only to read-write specified directories/files
                FileSystemRights.WriteData |
                FileSystemRights.AppendData |
                FileSystemRights.ReadExtendedAttributes |
                FileSystemRights.WriteExtendedAttributes |
                FileSystemRights.ExecuteFile |
                FileSystemRights.ReadAttributes |
                FileSystemRights.WriteAttributes |
                FileSystemRights.ReadPermissions |
                FileSystemRights.Synchronize;

            // The owner gets the limited client rights, while the network logon SID is denied
            // those same rights.
            securityDescriptor.DiscretionaryAcl.AddAccess(AccessControlType.Allow, owner, (int)clientRights, InheritanceFlags.None, PropagationFlags.None);
            securityDescriptor.DiscretionaryAcl.AddAccess(AccessControlType.Deny, anon, (int)clientRights, InheritanceFlags.None, PropagationFlags.None);	

             // Now create Discretionary ACE's for the other users you allow
            foreach (SecurityIdentifier user in UserToSid(allowedUsers))
            {
                securityDescriptor.DiscretionaryAcl.AddAccess(AccessControlType.Allow, user, (int)adminRights, InheritanceFlags.None, PropagationFlags.None);
            }
            return securityDescriptor;
        }

        /// <summary>
        /// map a collection of client names to ip addresses
        /// <br/><b>EVERYONE</b> input string indicates empty collection return value 
        /// <b>LOOPBACK</b> - remote server has no network adapter, still allow loopback ippaddr
        /// </summary>
        /// <param name="allowedClients">a collection of client hostnames</param>
        /// <returns>mapping hostname to interetnaddress</returns>
        protected static Dictionary<IPAddress, string> ClientNameToIp(string[] allowedClients)
        {
            // Only a one-element list equal to EVERYONE short-circuits. An empty array also
            // returns an empty dictionary, which the callback treats as "allow every client".
            // EVERYONE mixed with other names is looked up like a host name.
            if (allowedClients.Length == 1)
            {
                if (allowedClients[0] == Constants.EVERYONE)
                {
                    return new Dictionary<IPAddress, string>();
                }
            }
            // The capacity is only a hint; one host name can add several addresses.
            Dictionary<IPAddress, string> clientInfo = new Dictionary<IPAddress, string>(allowedClients.Length);
            foreach (string client in allowedClients)
            {
                try
                {
                    IPAddress clientAdr;
                    if (IPAddress.TryParse(client, out clientAdr))
                    {
                        // When two entries map to the same address, the first name is kept and
                        // later ones are only logged.
                        if (!clientInfo.ContainsKey(clientAdr))
                        {
                            clientInfo.Add(clientAdr, client);
                        }
                        logger.InfoFormat(ClientNameToIPInfoFile, clientAdr, client);
                    }
                    else
                    {
                        IPHostEntry remoteEntry;
                        // LOOPBACK is matched case-insensitively. It adds the loopback address and
                        // then every address DNS returns for the local machine name.
                        if (string.Equals(client, Constants.LOOPBACK, StringComparison.InvariantCultureIgnoreCase))
                        {
                            remoteEntry = Dns.GetHostEntry(Environment.MachineName);
                            if (!clientInfo.ContainsKey(IPAddress.Loopback))
                            {
                                clientInfo.Add(IPAddress.Loopback, client);
                            }
                            logger.InfoFormat(ClientNameToIPInfoFile, IPAddress.Loopback, Constants.LOOPBACK);
                        }
                        else
                        {
                            // Every address DNS returns for the host is allowed, IPv4 and IPv6
                            // alike.
                            remoteEntry = Dns.GetHostEntry(client);
                        }
                        foreach (IPAddress adr in remoteEntry.AddressList)
                        {
                            if (!clientInfo.ContainsKey(adr))
                            {
                                clientInfo.Add(adr, client);
                            }
                            logger.InfoFormat(ClientNameToIPInfoFile, adr, client);
                        }
                    }
                }
                catch (Exception err)
                {
                    // One unresolvable entry aborts the whole mapping. The error is logged and
                    // rethrown wrapped, with the original as the inner exception.
                    string error = string.Format(ClientNameToIPCouldntOpenFile, client, err.ToString());
                    logger.Error(error);
                    throw new Exception(error, err);
                }
            }
            return clientInfo;
        }

        /// <summary>
        /// Map a collection of user windowsid's to securityidentifiers
        /// </summary>
        /// <param name="users">collection of user names such "DOMAIN\\user"</param>
        /// <returns>collection of security identifiers</returns>
        protected static List<SecurityIdentifier> UserToSid(string[] users, ref bool allowEveryOne)
        {
            // Order follows the input list, and entries after an Everyone match are never
            // resolved.
            List<SecurityIdentifier> userInfo = new List<SecurityIdentifier>();
            foreach (string user in users)
            {
                try
                {
                    // Exact, case-sensitive match against the constant. It adds the World SID,
                    // sets the flag and stops the loop.
                    if (user == Constants.EVERYONE)
                    {
                        allowEveryOne = true;
                        SecurityIdentifier everyOne = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        userInfo.Add(everyOne);
                        break;
                    }
                    // Translate throws for an unknown account, and the catch below wraps that.
                    NTAccount account = new NTAccount(user);
                    SecurityIdentifier session = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
                    userInfo.Add(session);
                    // A name that resolves to the World SID also sets the flag and stops, even if
                    // it does not match the constant's text.
                    if (session.IsWellKnown(WellKnownSidType.WorldSid))
                    {
                        allowEveryOne = true;
                        break;
                    }
                }
                catch (Exception err)
                {
                    // Any lookup failure ends the call: it is logged and rethrown wrapped with the
                    // user name.
                    string error = string.Format(UserToSidFileReadError, user, err.ToString());
                    logger.Error(error);
                    throw new Exception(error, err);
                }
            }
            return userInfo;
        }

        /// <summary>
        /// Map a collection of user windowsid's to securityidentifiers
        /// </summary>
        /// <param name="users">collection of user names such "DOMAIN\\user"</param>
        /// <returns>collection of security identifiers</returns>
        protected static List<SecurityIdentifier> UserToSid(string[] users)
        {
            // Convenience overload whose Everyone flag is discarded.
            bool duma = false;
            return UserToSid(users, ref duma);
        }
        #endregion Secureified_TCP_methods
        #endregion Helpers

        /// <summary>
        /// Authorizes incoming tcp connections by client address and windows identity
        /// </summary>
        private class ServerConnectAuthenticationCallback : IAuthorizeRemotingConnection
        {
            /// <summary>
            /// When true, IsConnectingIdentityAuthorized accepts every identity without checking
            /// SIDs.
            /// </summary>
            private bool allowEveryOne;
            /// <summary>
            /// Both initializers are replaced by the constructor's lookups.
            /// </summary>
            private Dictionary<IPAddress, string> allowedClients = new Dictionary<IPAddress, string>();
            private List<SecurityIdentifier> allowedUsers = new List<SecurityIdentifier>();

            /// <summary>
            /// Lookup exceptions from either helper propagate, so the TCP channel is not created.
            /// </summary>
            public ServerConnectAuthenticationCallback(string[] clients, string[] users)
            {
                bool everyOne = true;
                allowedClients = RemotingManager.ClientNameToIp(clients);
                allowedUsers = RemotingManager.UserToSid(users, ref everyOne);
            }

            private static readonly ILog logger = LogManager.GetLogger("Wp.Common.RemotingManager.ServerConnectAuthenticationCallback");

            public bool IsConnectingEndPointAuthorized(EndPoint endPoint)
            {
                if (endPoint.AddressFamily == AddressFamily.InterNetwork || endPoint.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    IPEndPoint ipEndPoint = (IPEndPoint)endPoint;
                    if (allowedClients.Count == 0)
                    {
                        logger.InfoFormat("No client restriction configured, connection from {0} allowed", ipEndPoint.Address.ToString());
                        return true;
                    }
                    if (allowedClients.ContainsKey(ipEndPoint.Address))
                    {
                        logger.InfoFormat("Connection from {0} ({1}) allowed", ipEndPoint.Address, allowedClients[ipEndPoint.Address]);
                        return true;
                    }
                    logger.WarnFormat("Connection from {0} rejected", ipEndPoint.Address.ToString());
                    return false;
                }
                logger.WarnFormat("Connection from {0} rejected", endPoint.ToString());
                return false;
            }

            /// <summary>
            /// An authenticated identity passes if its user SID equals an allowed SID or its groups
            /// contain one, and the first match wins. An unauthenticated identity is rejected
            /// unless allowEveryOne is set.
            /// </summary>
            public bool IsConnectingIdentityAuthorized(IIdentity identity)
            {
                if (allowEveryOne)
                {
                    logger.InfoFormat("Identity {0} authorized", "Everyone");
                    return true;
                }
                if (identity.IsAuthenticated)
                {
                    WindowsIdentity windowsIdentity = identity as WindowsIdentity;
                    for (int i = 0; i < allowedUsers.Count; i++)
                    {
                        if (windowsIdentity.User == allowedUsers[i])
                        {
                            logger.InfoFormat("Identity {0} authorized", windowsIdentity.Name);
                            return true;
                        }
                        if (windowsIdentity.Groups.Contains(allowedUsers[i]))
                        {
                            logger.InfoFormat("Identity {0} authorized by group membership", windowsIdentity.Name);
                            return true;
                        }
                    }
                }
                logger.WarnFormat("Identity {0} rejected", identity.Name);
                return false;
            }
        }
    }
    /// <summary>
    /// Carries the data for one thread-pool event: the processed object of type T, a target
    /// instance, a method name with its arguments and argument types, any exception, and a thread
    /// index. Every property is a plain get/set with no validation, and a new instance holds
    /// default values until set.
    /// </summary>
    public class ThreadPoolEventArgs<T> : EventArgs
    {
        private T processedObject;

        private object classInstance;
        private string methodName;
        private object [] parameters;
        private Type [] paramTypes;
        private Exception exception;
        private int threadIndex;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ThreadPoolEventArgs()
        {
        }

        public T ProcessedObject
        {
            get { return processedObject; }
            set { processedObject = value; }
        }

        public object ClassInstance 
        { 
            get { return classInstance; } 
            set { classInstance = value; }
        }

        public string MethodName
        {
            get { return methodName; }
            set { methodName = value; }
        }

        public object [] Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        public Type [] ParamTypes
        {
            get { return paramTypes; }
            set { paramTypes = value; }
        }

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }

        public int ThreadIndex 
        {
            get { return threadIndex; }
            set { threadIndex = value; }
        }
    }
}
