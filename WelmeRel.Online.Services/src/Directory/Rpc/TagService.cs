/*
 * Exposes tag reads and edits over JSON-RPC under the "Tag" namespace. Each call goes to a
 * TagFacade built on first use from the session ID. Reads convert the facade's UserTag objects
 * into TagBag view bags before wrapping them under "result". SaveTag takes a TagBag straight from
 * the client.
 */
using Privitix.Json.Rpc;
using Privitix.Serialization;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using WelmeRel.Online.Directory.ViewBags;
using Privitix.Reflection;

namespace WelmeRel.Online.Services.Directory.Rpc
{
	[Loadable(Description = "Tag RPC Service")]
	[MigratedService]
	[TypeInformation(typeof(TagBag))]
	public class TagService : RpcHandler
	{
		override public string Namespace
		{
			get
			{
				return "Tag";
			}
		}

		private TagFacade m_facade;

		protected TagFacade Facade
		{
			get
			{
				if (m_facade == null)
					m_facade = new TagFacade((int)this.SessionID);

				return m_facade;
			}
		}

		[MigratedService(DeprecatedNamespace="Directory")]
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetTags(int appId)
		{
			// ConvertAll maps each UserTag to a new TagBag, giving a list of the same length and
			// order to wrap.
			return new SerializationWrapper(Facade.GetTags(appId).ConvertAll<TagBag>(delegate(Privitix.Directory.UserTag _tag){ return new TagBag(_tag); }), "result");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetTagById(int appId, int iTagID)
		{
			// A single tag is also converted to a TagBag before wrapping, matching the shape
			// returned by GetTags.
			return new SerializationWrapper(new TagBag(Facade.GetTagByID(appId, iTagID)), "result");
		}

		[JsonRpcMethod(Idempotent = true)]
		public void SaveTag(int appId, TagBag tagBag)
		{
			Facade.SaveTag(appId, tagBag);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void RemoveTag(int appId, int iTagID)
		{
			Facade.RemoveTag(appId, iTagID);
		}
	}
}
