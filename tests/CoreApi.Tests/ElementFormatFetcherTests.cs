/*
 * Checks that the per-request format cache keeps item-URI lookups apart, so looking up a second
 * URI does not replace the answer for the first. A RealProxy acts as the WCF service and derives
 * each format's id from the call's argument.
 */
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using inPoint.Core.API.Shared;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Xunit;

namespace CoreApi.Tests
{
    /// <summary>The per-request format cache of the API (ElementFormatFetcher).</summary>
    public class ElementFormatFetcherTests
    {
        /// <summary>A service whose item "uri-N" has the format of id N.</summary>
        private class FormatsByUri : RealProxy
        {
            public FormatsByUri() : base(typeof(IUnifyWcf)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // For an item URI the id is the text after the four-character prefix, so "uri-2"
                // gives 2; any other method takes its first argument as the id.
                int id = call.MethodName == nameof(IUnifyWcf.GetElementFormatByItemUri) ? int.Parse(((string)call.Args[0]).Substring(4)) : (int)call.Args[0];
                return new ReturnMessage(new ElementFormat { Id = id }, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void AnItemUriLookedUpAgainGivesItsOwnFormat()
        {
            var fetcher = new ElementFormatFetcher((IUnifyWcf)new FormatsByUri().GetTransparentProxy());

            fetcher.GetElementFormatByItemUri("uri-1");
            fetcher.GetElementFormatByItemUri("uri-2");

            // Without per-URI keys, the answer for "uri-2" would come back here as 2.
            Assert.Equal(1, fetcher.GetElementFormatByItemUri("uri-1").Id);
        }
    }
}
