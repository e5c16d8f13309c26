/*
 * Each JSON-RPC method here passes its arguments unchanged to one RpcUserFacade, which the Facade
 * getter builds from the handler's SessionID the first time any method needs it. Per-session state
 * therefore lives in the facade, and the methods do not need to be called in any order. Most
 * results come back in a SerializationWrapper keyed "result". The remove, template-save,
 * access-mask-save and firewall-check calls return the facade's bool as is, and SendStart returns
 * nothing. Every method takes appId first and forwards it rather than storing it.
 */
using Privitix.Json.Rpc;
using System;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Web.Services.Validation;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using WelmeRel.Online.Directory.ViewBags;


namespace WelmeRel.Online.Services.Directory.Rpc
{
	/// <summary>
	/// Serves user, template, access-mask and device calls under the "User" namespace; UserBag type
	/// information is published to clients.
	/// </summary>
	[Loadable(Description = "User RPC Service")]
	[MigratedService]
	[TypeInformation(typeof(UserBag))]
	public class RpcUserService : RpcHandler
	{
		override public string Namespace
		{
			get
			{
				return "User";
			}
		}

		/// <summary>
		/// Null until the Facade getter first runs; nothing else in the class assigns it.
		/// </summary>
		private RpcUserFacade m_facade;

		protected RpcUserFacade Facade
		{
			get
			{
				// Lazily built from SessionID cast to int, so one facade serves every call on this
				// handler instance.
				if( m_facade == null )
					m_facade = new RpcUserFacade((int)this.SessionID);

				return m_facade;
			}
		}

		/// <summary>
		/// The query string reaches the facade as received; any parsing, or handling of an empty or
		/// null query, happens there.
		/// </summary>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper QueryUsers(int appId, string query)
		{
			return new SerializationWrapper(Facade.QueryUsers(appId, query),"result");
		}

		/// <summary>
		/// Both arrays are forwarded as received; nothing here checks that they are non-null or
		/// that their lengths match.
		/// </summary>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper BatchEditUsers(int appId, int[] arrUserTypesID, BatchCommandBag[] arrBatchCommandBag)
		{
			return new SerializationWrapper(Facade.BatchEditUsers(appId, arrUserTypesID, arrBatchCommandBag),"result");
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper LoadUser(int appId, int id)
		{
			return new SerializationWrapper(Facade.LoadUser(appId, id),"result");
		}

		/// <summary>
		/// Validate is the only thing that sets this apart from the plain pass-through methods
		/// around it; the body just wraps the facade's result.
		/// </summary>
		[JsonRpcMethod(Idempotent=true)]
		[Validate]
		public SerializationWrapper SaveUser(int appId, UserBag user)
		{
			return new SerializationWrapper(Facade.SaveUser(appId, user),"result");
		}
		
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper SendConfigurationRequests(int appId, int deviceId)
		{
			return new SerializationWrapper(Facade.SendConfigurationRequests(appId, deviceId), "result");
		}

		/// <summary>
		/// Returns the facade's boolean directly rather than a wrapped object, so clients get a
		/// bare true or false.
		/// </summary>
		[JsonRpcMethod(Idempotent=true)]
		public Boolean RemoveUser(int appId, int id)
		{
			return Facade.RemoveUser(appId, id);
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper LoadUserImage(int appId, int userId, int id)
		{
			return new SerializationWrapper(Facade.LoadUserImage(appId, userId, id),"result");
		}

		/// <summary>
		/// loadFullSizeImage has a default of false in the signature and is otherwise forwarded as
		/// given.
		/// </summary>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper LoadPrimaryUserImage(int appId, int userId, Boolean loadFullSizeImage = false)
		{
			return new SerializationWrapper(Facade.LoadPrimaryUserImage(appId, userId, loadFullSizeImage),"result");
		}

		//LOAD ALL USER TEMPLATES
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetUserTemplates(int appId)
		{
			return new SerializationWrapper(Facade.GetUserTemplates(appId), "result");
		}

		//GET USER TEMPLATE OBJECT
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetUserTemplate(int appId, int templateId)
		{
			return new SerializationWrapper(Facade.GetUserTemplate(appId, templateId), "result");
		}

		//GET EDIT USER ACCESS MASK OBJECT
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetEditUserAccessMask(int appId)
		{
			return new SerializationWrapper(Facade.GetEditUserAccessMask(appId), "result");
		}

		//GET EDIT USER ACCESS MASK OBJECTs
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetEditUserAccessMasks(int appId)
		{
			return new SerializationWrapper(Facade.GetEditUserAccessMasks(appId), "result");
		}

		//SAVE EDIT USER ACCESS MASK
		[JsonRpcMethod(Idempotent = true)]
		[Validate]
		public bool SaveEditUserAccessMask(int appId, WelmeRel.Online.Directory.UserTemplateAccessMaskBag accessMask)
		{
			return Facade.SaveEditUserAccessMask(appId, accessMask);
		}

		//SAVE USER TEMPLATE
		[JsonRpcMethod(Idempotent = true)]
		[Validate]
		public bool SaveUserTemplate(int appId, WelmeRel.Online.Directory.UserTemplateBag userTemplate)
		{
			return Facade.SaveUserTemplate(appId, userTemplate);
		}

		//REMOVE USER TEMPLATE
		[JsonRpcMethod(Idempotent = true)]
		public Boolean RemoveUserTemplate(int appId, int id)
		{
			return Facade.RemoveUserTemplate(appId, id);
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetRoles(int appId)
		{
			return new SerializationWrapper(Facade.GetRoles(appId), "result");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetDeviceDefinitions(int appId)
		{
			return new SerializationWrapper(Facade.GetDeviceDefinitions(appId), "result");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetDeviceMappers(int appId)
		{
			return new SerializationWrapper(Facade.GetDeviceMappers(appId), "result");
		}

		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetOperatorCountries(int appId)
		{
			return new SerializationWrapper(Facade.GetOperatorCountries(appId),"result");
		}

		/// <summary>
		/// country goes to the facade as a plain string with no check or normalising here.
		/// </summary>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetMobileNetworks(int appId, string country)
		{
			return new SerializationWrapper(Facade.GetMobileNetworks(appId, country), "result");
		}

		/// <summary>
		/// Void, so the client gets no result value; a failure in the facade reaches it only as an
		/// exception.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public void SendStart(int appId, int userId, int[] deviceIds)
		{
			Facade.SendStart(appId, userId, deviceIds);
		}

		/// <summary>
		/// Only appId is passed, so what the check covers is decided by the facade and the session
		/// it was built with.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public bool CheckFirewallClearance(int appId)
		{
			return Facade.CheckFirewallClearance(appId);
		}
	};
}
