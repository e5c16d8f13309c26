/*
 * Exposes application, user and site settings over JSON-RPC under the "Settings" namespace. Each
 * call goes to a SettingsFacade built on first use from the handler's session ID. Getters return
 * the facade's Settings or object values directly, without a SerializationWrapper. The exception
 * is GetFactorizedUserSettings, which hands back the facade's own wrapper. Most setters come in an
 * object form plus Int and Float forms, and the typed parameter is passed to the same facade
 * method. Site setters report true to the caller, while application and user setters return
 * nothing.
 */
using System;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;

namespace WelmeRel.Online.Services.Directory.Rpc
{
	[Loadable(Description = "Settings RPC Service")]
	[MigratedService]
	public class SettingsService : RpcHandler
	{
		override public string Namespace
		{
			get
			{
				return "Settings";
			}
		}

		private SettingsFacade m_facade;

		/// <summary>
		/// Created on first access and cached in m_facade, so all calls on one handler instance
		/// share one facade.
		/// </summary>
		protected SettingsFacade Facade
		{
			get
			{
				if (m_facade == null)
					m_facade = new SettingsFacade((int)this.SessionID);

				return m_facade;
			}
		}

		/****************************
		 * Application Setting
		 ****************************/
		[JsonRpcMethod(Idempotent = true)]
		public Settings GetApplicationSettings(int appId)
		{
			
			return Facade.GetApplicationSettings(appId);
		}

		[JsonRpcMethod(Idempotent = true)]
		public object GetApplicationSetting(int appId, string groupName, string valueName)
		{
			return Facade.GetApplicationSetting(appId, valueName);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void SetApplicationSetting(int appId, string groupName, string valueName, object value)
		{
			Facade.SetApplicationSetting(appId, valueName, value);
		}

		/// <summary>
		/// Calls the same facade method as SetApplicationSetting. The parameter type decides how
		/// the JSON value is read: int here, double in the Float form.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public void SetApplicationSettingInt(int appId, string groupName, string valueName, int value)
		{
			Facade.SetApplicationSetting(appId, valueName, value);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void SetApplicationSettingFloat(int appId, string groupName, string valueName, double value)
		{
			Facade.SetApplicationSetting(appId, valueName, value);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void RemoveApplicationSetting(int appId, string groupName, string valueName)
		{
			Facade.RemoveApplicationSetting(appId, valueName);
		}
		

		/****************************
		 * User Setting
		 ****************************/
		[JsonRpcMethod(Idempotent = true)]
		public Settings GetUserSettings(int appId)
		{
			// Returns the facade's Settings object directly; it is serialised by the RPC layer
			// rather than wrapped under a key.
			return Facade.GetUserSettings(appId);
		}

		[JsonRpcMethod(Idempotent = true)]
		public object GetUserSetting(int appId, string valueName)
		{
			return Facade.GetUserSetting(appId, valueName);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void SetUserSetting(int appId, string valueName, object value)
		{
			Facade.SetUserSetting(appId, valueName, value);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void SetUserSettingInt(int appId, string valueName, int value)
		{
			Facade.SetUserSetting(appId, valueName, value);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void SetUserSettingFloat(int appId, string valueName, double value)
		{
			Facade.SetUserSetting(appId, valueName, value);
		}

		[JsonRpcMethod(Idempotent = true)]
		public void RemoveUserSetting(int appId, string valueName)
		{
			// Calls the facade's RemoveUsersSetting, whose name differs by one letter from this
			// RPC method.
			Facade.RemoveUsersSetting(appId, valueName);
		}

		[JsonRpcMethod(Idempotent = true)]
		public object GetUserAndAppSetting(int appId, string valueName)
		{
			// How user and application values combine for this key is decided inside the facade,
			// not here.
			return Facade.GetUserAndAppSetting(appId, valueName);
		}

		[JsonRpcMethod(Idempotent=true)]
		public void SetUserAndAppSetting(int appId, string valueName, object value)
		{
			// This combined setter has object and Int forms only; there is no Float form as in the
			// other groups.
			Facade.SetUserAndAppSetting(appId, valueName, value);
		}

		[JsonRpcMethod(Idempotent=true)]
		public void SetUserAndAppSettingInt(int appId, string valueName, int value)
		{
			Facade.SetUserAndAppSetting(appId, valueName, value);
		}


		/****************************
		 * Site Setting
		 ****************************/
		[JsonRpcMethod(Idempotent = true)]
		public Settings GetSiteSettings(int appId)
		{
			return Facade.GetSiteSettings(appId);
		}

		[JsonRpcMethod(Idempotent = true)]
		public Settings GetSiteSettingsByNamespace(int appId, string strNamespace)
		{
			// Same as GetSiteSettings but scoped by strNamespace, which is passed through to the
			// facade.
			return Facade.GetSiteSettingsByNamespace(appId, strNamespace);
		}

		[JsonRpcMethod(Idempotent = true)]
		public object GetSiteSetting(int appId, string valueName)
		{
			return Facade.GetSiteSetting(appId, valueName);
		}

		[JsonRpcMethod(Idempotent = true)]
		public Boolean SetSiteSetting(int appId, string valueName, object value)
		{
			// bRetval is never changed, so the method returns true once the facade call completes.
			// Any exception from the facade reaches the RPC caller instead of producing false.
			Boolean bRetval = true;
			Facade.SetSiteSetting(appId, valueName, value);
			return bRetval;
		}

		[JsonRpcMethod(Idempotent = true)]
		public Boolean SetSiteSettingInt(int appId, string valueName, int value)
		{
			Boolean bRetval = true;
			Facade.SetSiteSetting(appId, valueName, value);
			return bRetval;
		}

		[JsonRpcMethod(Idempotent = true)]
		public Boolean SetSiteSettingFloat(int appId, string valueName, double value)
		{
			Boolean bRetval = true;
			Facade.SetSiteSetting(appId, valueName, value);
			return bRetval;
		}

		/// <summary>
		/// Same pattern as SetSiteSetting: the result is true on return, and failures surface as
		/// exceptions.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public Boolean SetSiteSettingByNamespace(int appId, string strNamespace, string valueName, object value)
		{
			Boolean bRetval = true;
			Facade.SetSiteSettingByNamespace(appId, strNamespace, valueName, value);
			return bRetval;
		}

		[JsonRpcMethod(Idempotent = true)]
		public Boolean SetSiteSettingByNamespaceInt(int appId, string strNamespace, string valueName, int value)
		{
			Boolean bRetval = true;
			Facade.SetSiteSettingByNamespace(appId, strNamespace, valueName, value);
			return bRetval;
		}

		[JsonRpcMethod(Idempotent = true)]
		public Boolean SetSiteSettingByNamespaceFloat(int appId, string strNamespace, string valueName, double value)
		{
			Boolean bRetval = true;
			Facade.SetSiteSettingByNamespace(appId, strNamespace, valueName, value);
			return bRetval;
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetFactorizedUserSettings(int appId, Int32 iUserId, String[] strArrSettingKeys)
		{
			// Returns the facade's SerializationWrapper as is, unlike the other getters in this
			// class.
			return Facade.GetFactorizedUserSettings(appId, iUserId, strArrSettingKeys);
		}

	}
}
