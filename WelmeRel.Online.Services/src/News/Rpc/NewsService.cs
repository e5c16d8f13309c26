/*
 * Exposes GetNews as a JSON-RPC method in the "News" namespace. Each call creates a NewsFacade for
 * the caller's session and wraps the feed under "siteAdminNews".
 */
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;

namespace WelmeRel.Online.Services.News.Rpc
{
	[Loadable(Description = "News RPC Service")]
	public class NewsService : RpcHandler
	{
		public override string Namespace {
			get { return "News"; }
		}

		[JsonRpcMethod]
		public SerializationWrapper GetNews(int iApplicationID) {
			SiteAdminNews cList = new NewsFacade((int)SessionID).GetSiteAdminNews(iApplicationID);
			return new SerializationWrapper(cList, "siteAdminNews");
		}
	}
}
