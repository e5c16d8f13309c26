/*
 * Exposes view management over JSON-RPC, passing each call with its application ID to a
 * JsonViewManagerFacade that is created on first use and reused by the same service instance.
 */
using Privitix.Json.Rpc;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Serialization;
using Privitix.Web.Services.Validation;

using WelmeRel.Admin.Service.ViewBags;
using WelmeRel.Online.Directory;

using Jayrock.JsonRpc;

namespace WelmeRel.Admin.Service.json
{
	/// <summary>
	/// Json View service
	/// </summary>
	public class View : JsonServiceBase
	{
		private JsonViewManagerFacade m_facade = null;

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetViews( int appId )
		{
			return Facade.GetViews( appId );
		}

		/// <summary>
		/// The RPC name GetViewById maps to the facade's GetViewByID.
		/// </summary>
		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetViewById(int appId, int iViewID)
		{
			return Facade.GetViewByID(appId, iViewID);
		}

		[ValidateAttribute]
		[JsonRpcMethod( Idempotent = true )]
		public void SaveView ( int appId, ViewDetailsBag viewBag )
		{
			Facade.SaveView( appId, viewBag );
		}

		[JsonRpcMethod( Idempotent = true )]
		public void RemoveView( int appId, int iViewID )
		{
			Facade.RemoveView( appId, iViewID );
		}

		/// <summary>
		/// Public and non-virtual, so code outside the class reaches the same cached facade and a
		/// subclass cannot replace it.
		/// </summary>
		public JsonViewManagerFacade Facade
		{
			get
			{
				if ( m_facade == null )
				{
					m_facade = new JsonViewManagerFacade();
				}
				return m_facade;
			}
		}
	}
}
