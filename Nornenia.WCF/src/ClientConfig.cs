/*
 * Creates a WCF client channel for a contract from web configuration. It scans the client
 * section's endpoints for one whose contract matches the requested name, ignoring case. It then
 * builds that endpoint's address, with identity and headers, and creates its binding from the
 * bindings section by configuration name. No loop exits early, so when several endpoints match,
 * the last one supplies both address and binding.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.Web.Configuration;

namespace Nornenia.WCF
{
    public static class ClientConfig
    {
        public static TWcfInterface Connect<TWcfInterface>()
        {
            // Name is the short type name without namespace, so the endpoint's contract attribute
            // must hold just that, e.g. "IOrders" rather than a namespace-qualified name.
            string typeName = typeof(TWcfInterface).Name;
            return Connect<TWcfInterface>(typeName);
        }

        public static TWcfInterface Connect<TWcfInterface>(string typeName)
        {
            ClientSection client = (ClientSection)WebConfigurationManager.GetSection(ObfuscatedStrings.Get(1805));
            EndpointAddress endpointAddress = null;
            Binding binding = null;

            foreach (ChannelEndpointElement endpointElement in client.Endpoints)
            {
                if (String.Equals(typeName, endpointElement.Contract, StringComparison.InvariantCultureIgnoreCase))
                {
                    EndpointIdentity endpointIdentity;

                    // An empty UPN identity is the fallback; each later non-empty setting
                    // overrides the previous, so precedence runs UPN, DNS, RSA, SPN, e.g. DNS and
                    // SPN both set gives an SPN identity.
                    endpointIdentity = EndpointIdentity.CreateUpnIdentity("");
                    if (endpointElement.Identity.UserPrincipalName != null)
                        if (!String.IsNullOrEmpty(endpointElement.Identity.UserPrincipalName.Value))
                            endpointIdentity = EndpointIdentity.CreateUpnIdentity(endpointElement.Identity.UserPrincipalName.Value);

                    if (endpointElement.Identity.Dns != null)
                        if (!String.IsNullOrEmpty(endpointElement.Identity.Dns.Value))
                            endpointIdentity = EndpointIdentity.CreateDnsIdentity(endpointElement.Identity.Dns.Value);

                    if (endpointElement.Identity.Rsa != null)
                        if (!String.IsNullOrEmpty(endpointElement.Identity.Rsa.Value))
                            endpointIdentity = EndpointIdentity.CreateRsaIdentity(endpointElement.Identity.Rsa.Value);

                    if (endpointElement.Identity.ServicePrincipalName != null)
                        if (!String.IsNullOrEmpty(endpointElement.Identity.ServicePrincipalName.Value))
                            endpointIdentity = EndpointIdentity.CreateSpnIdentity(endpointElement.Identity.ServicePrincipalName.Value);

                    // The configured headers are copied into a list only to get the array that the
                    // EndpointAddress constructor takes.
                    List<AddressHeader> headers = new List<AddressHeader>(endpointElement.Headers.Headers);

                    endpointAddress = new EndpointAddress(endpointElement.Address, endpointIdentity, headers.ToArray());

                    Type bindingType = ((BindingsSection)WebConfigurationManager.GetSection(ObfuscatedStrings.Get(1858)))[endpointElement.Binding].BindingType;
                    string bindingConfiguration = endpointElement.BindingConfiguration;
                    // The binding type needs a public constructor taking one string, the binding
                    // configuration name; otherwise Activator throws MissingMethodException.
                    binding = (Binding)Activator.CreateInstance(bindingType, new object[] { bindingConfiguration });
                }
            }

            return ChannelFactory<TWcfInterface>.CreateChannel(binding, endpointAddress);
        }
    }
}
