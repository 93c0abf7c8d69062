/*
 * WCF contract exposing one syndication feed over HTTP GET; the known-type attributes let the
 * abstract formatter return type carry either an Atom 1.0 or RSS 2.0 formatter.
 */
namespace Nornenia.Unify.WCF
{
	using System;
	using System.ServiceModel;
	using System.ServiceModel.Syndication;
	using System.ServiceModel.Web;
	using System.Web;
	using Nornenia.API;

	/// <summary>
	/// Feed service contract
	/// </summary>
	[ServiceKnownType(typeof(Atom10FeedFormatter))]
	[ServiceKnownType(typeof(Rss20FeedFormatter))]
	[ServiceContract(Namespace = "http://www.vendor.example/webservices/NORNENIA-STORAGE/")]
	public interface IUnifyFeed
	{
		/// <summary>
		/// The "*" template matches any path under the endpoint, and Bare returns the formatter
		/// without a wrapper element.
		/// </summary>
		[WebGet(BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "*")]
		[OperationContract]
		SyndicationFeedFormatter GetFeed();
	}
}
