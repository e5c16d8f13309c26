/*
 * Exposes user administration over JSON-RPC. Each public method takes the application ID and
 * passes its arguments unchanged to a UserFacade, returning the facade's result. The facade is
 * created on first use and kept for the life of this service instance. Methods that fetch data are
 * marked Idempotent, and the methods taking user, access-mask or template bags also carry
 * ValidateAttribute. SendConfigurationRequests is the only method that wraps the facade's result
 * itself.
 */
using Privitix.Json.Rpc;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.DAO;
using Privitix.Serialization;
using Privitix.Web.Services.Validation;

using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using Jayrock.JsonRpc;
using NLog;

namespace WelmeRel.Admin.Service.json
{
	/// <summary>
	/// Json user service
	/// </summary>
	public class User : JsonServiceBase
	{
		/// <summary>
		/// Stays null until Facade is first read; every RPC method goes through the property rather
		/// than this field.
		/// </summary>
		private UserFacade m_facade = null;

		/// <summary>
		/// The query text reaches the facade as received; any interpretation of it happens there.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper QueryUsers(int appId, string query)
		{
			return Facade.QueryUsers( appId, query );
		}

		/// <summary>
		/// Both arrays are forwarded as received, so null or empty arrays reach the facade
		/// unchanged.
		/// </summary>
		[JsonRpcMethod]
		public SerializationWrapper BatchEditUsers(int appId, int[] arrUserTypesID, WelmeRel.Online.Command.BatchCommandBag[] arrBatchCommandBag )
		{
			return Facade.BatchEditUsers( appId, arrUserTypesID, arrBatchCommandBag );
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper LoadUser( int appId, int id )
		{
			return Facade.LoadUser( appId, id );
		}

		/// <summary>
		/// Carries ValidateAttribute like the other methods that take a bag argument.
		/// </summary>
		[JsonRpcMethod]
		[ValidateAttribute]
		public SerializationWrapper SaveUser( int appId, ViewBags.UserBag user)
		{
			return Facade.SaveUser( appId, user );
		}

		[JsonRpcMethod]
		public SerializationWrapper SendConfigurationRequests(int appId, int deviceId)
		{
			// Here the facade's value is not already a SerializationWrapper, so it is wrapped
			// under the name "result" to match the return type of the other calls.
			return new SerializationWrapper( Facade.SendConfigurationRequests( appId, deviceId ), "result" );
		}

		/// <summary>
		/// The facade's flag is returned directly as a JSON boolean.
		/// </summary>
		[JsonRpcMethod]
		public bool RemoveUser( int appId, int id )
		{
			return Facade.RemoveUser( appId, id );
		}

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetUserTemplates( int appId )
		{
			return Facade.GetUserTemplates( appId );
		}

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetEditUserAccessMask(int appId)
		{
			return Facade.GetEditUserAccessMask( appId );
		}

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetEditUserAccessMasks( int appId )
		{
			return Facade.GetEditUserAccessMasks( appId );
		}

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetImportUserTemplates( int appId )
		{
			return Facade.GetImportUserTemplates( appId );
		}

		[JsonRpcMethod]
		[ValidateAttribute]
		public bool SaveEditUserAccessMask( int appId, UserTemplateAccessMaskBag accessMask )
		{
			return Facade.SaveEditUserAccessMask( appId, accessMask );
		}

		[ValidateAttribute]
		[JsonRpcMethod]
		public bool SaveUserTemplate( int appId, UserTemplateBag userTemplate )
		{
			return Facade.SaveUserTemplate( appId, userTemplate );
		}

		[JsonRpcMethod]
		public bool RemoveUserTemplate( int appId, int id )
		{
			return Facade.RemoveUserTemplate( appId, id );
		}

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetRoles( int appId )
		{
			return Facade.GetRoles( appId );
		}

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetDeviceDefinitions( int appId )
		{
			return Facade.GetDeviceDefinitions( appId );
		}

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetDeviceMappers( int appId )
		{
			return Facade.GetDeviceMappers( appId );
		}

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetOperatorCountries( int appId )
		{
			return Facade.GetOperatorCountries( appId );
		}

		[JsonRpcMethod( Idempotent = true )]
		public SerializationWrapper GetMobileNetworks( int appId, string country )
		{
			return Facade.GetMobileNetworks( appId, country );
		}

		/// <summary>
		/// Returns nothing to the caller, so a failure reaches the client only as an exception from
		/// the facade.
		/// </summary>
		[JsonRpcMethod]
		public void SendStart( int appId, int userId, int[] deviceIds )
		{
			Facade.SendStart( appId, userId, deviceIds );
		}

		[JsonRpcMethod( Idempotent = true )]
		public bool CheckFirewallClearance(int appId)
		{
			return Facade.CheckFirewallClearance( appId );
		}

		/// <summary>
		/// Virtual so a derived service can supply another facade; the default JsonUserFacade is
		/// created once and reused for every later call on the same instance.
		/// </summary>
		protected virtual UserFacade Facade
		{
			get
			{
				if ( m_facade == null )
				{
					m_facade = new JsonUserFacade() ;
				}
				return m_facade ;
			}
		}
	}
}
