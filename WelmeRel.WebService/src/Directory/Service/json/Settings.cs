using Privitix.Json.Rpc;
using Privitix.Directory;
using Privitix.Serialization;

using Jayrock.JsonRpc;



namespace WelmeRel.Directory.Service.json
{
	/// <summary>
	/// Provides the settings
	/// </summary>
    public class Settings : JsonServiceBase
    {

        private SettingsFacade m_SettingsFacade;


		#region Application Settings


		/// <summary>
		/// Returns the settings for the application
		/// </summary>
		/// <param name="appId">The application id</param>
		[JsonRpcMethod(Idempotent = true)]
		public Privitix.Directory.Settings GetApplicationSettings(int appId)
		{
            return this.SettingsFacade.GetApplicationSettings(appId);
		}

		/// <summary>
		/// Gets a specific setting from the application namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="groupName">The groupname</param>
		/// <param name="valueName">The value name</param>
		[JsonRpcMethod(Idempotent = true)]
		public object GetApplicationSetting(int appId, string groupName, string valueName)
		{
            return this.SettingsFacade.GetApplicationSetting(appId, valueName);
        }

		/// <summary>
		/// Sets a specified setting from the application namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="groupName">The groupname</param>
		/// <param name="valueName">The value name</param>
		/// <param name="value">The new value</param>
		[JsonRpcMethod]
		public void SetApplicationSetting(int appId, string groupName, string valueName, object value)
		{
            this.SettingsFacade.SetApplicationSetting(appId, valueName, value);
		}


		/// <summary>
		/// Sets a integer number setting from the application namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="groupName">The groupname</param>
		/// <param name="valueName">The value name</param>
		/// <param name="value">The new value</param>
		[JsonRpcMethod]
		public void SetApplicationSettingInt(int appId, string groupName, string valueName, int value)
		{
            this.SettingsFacade.SetApplicationSetting(appId, valueName, value);
		}

		/// <summary>
		/// Sets a floating point number setting from the application namepsace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="groupName">The group name</param>
		/// <param name="valueName">The value name</param>
		/// <param name="value">The new value</param>		
		[JsonRpcMethod]
		public void SetApplicationSettingFloat(int appId, string groupName, string valueName, double value)
		{
            this.SettingsFacade.SetApplicationSetting(appId, valueName, value);
		}
        
		/// <summary>
		/// Removes a setting from the application namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="groupName">The group name</param>
		/// <param name="valueName">The value name</param>

		[JsonRpcMethod]
		public void RemoveApplicationSetting(int appId, string groupName, string valueName)
		{
            this.SettingsFacade.RemoveApplicationSetting(appId, valueName);
		}

		#endregion

		#region User Settings

		/// <summary>
		/// Returns the settings for a specified user and application
		/// </summary>
		/// <param name="appId">The application id</param>
		[JsonRpcMethod(Idempotent = true)]
		public Privitix.Directory.Settings GetUserSettings(int appId)
		{
            return this.SettingsFacade.GetUserSettings(appId);
		}

		/// <summary>
		/// Gets a specific setting from the user namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="valueName">The value name</param>
		[JsonRpcMethod(Idempotent = true)]
		public object GetUserSetting(int appId, string valueName)
		{
            return this.SettingsFacade.GetUserSetting(appId, valueName);
		}

		/// <summary>
		/// Sets a specific setting in the user namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="valueName">The value name</param>
		/// <param name="value">The new value</param>
		[JsonRpcMethod]
		public void SetUserSetting(int appId, string valueName, object value)
		{
            this.SettingsFacade.SetUserSetting(appId, valueName, value);
		}

		/// <summary>
		/// Sets an specific setting in the user namespace (integer specific)
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="valueName">The value name</param>
		/// <param name="value">The new value</param>

		[JsonRpcMethod]
		public void SetUserSettingInt(int appId, string valueName, int value)
		{
            this.SettingsFacade.SetUserSetting(appId, valueName, value);
		}

		/// <summary>
		/// Sets an specific setting in the user namespace (floating point specific)
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="valueName">The value name</param>
		/// <param name="value">The new value</param>

		[JsonRpcMethod]
		public void SetUserSettingFloat(int appId, string valueName, double value)
		{
            this.SettingsFacade.SetUserSetting(appId, valueName, value);
		}

		/// <summary>
		/// Removes a setting from the user namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="valueName">The value name</param>
		[JsonRpcMethod]
		public void RemoveUserSetting(int appId, string valueName)
		{
			this.SettingsFacade.RemoveUsersSetting(appId, valueName);
		}

		#endregion

		#region User and Application Settings

		/// <summary>
		/// Gets a setting from the user namespace, if not found getting the setting
		/// from the  appication namespace. If not found there, getting it from
		/// the web.config
		/// </summary>
		/// <param name="appId">The id of the application</param>
		/// <param name="valueName">The name of the setting</param>
		/// <returns>The setting</returns>
		[JsonRpcMethod(Idempotent = true)]
		public object GetUserAndAppSetting(int appId, string valueName)
		{
            return this.SettingsFacade.GetUserAndAppSetting(appId, valueName);
		}

        /// <summary>
        /// Sets the specified setting in the application or user namespace (depending on if the 
        /// sessions user is anonymous or not)
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="valueName">The value name</param>
        /// <param name="value">The new value</param>
		[JsonRpcMethod]
        public void SetUserAndAppSetting(int appId, string valueName, object value)
        {
            this.SettingsFacade.SetUserAndAppSetting(appId, valueName, value);
        }

        /// <summary>
		/// Sets an specific setting in the user or application namespace (integer specific)
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="valueName">The value name</param>
		/// <param name="value">The new value</param>
		[JsonRpcMethod]
		public void SetUserAndAppSettingInt(int appId, string valueName, int value)
		{
            this.SettingsFacade.SetUserAndAppSetting(appId, valueName, value);
		}
        

		#endregion

		#region Site Settings

		/// <summary>
		/// Returns all settings for the site
		/// </summary>
		/// <param name="appId">The application id</param>
		[JsonRpcMethod(Idempotent = true)]
		public Privitix.Directory.Settings GetSiteSettings(int appId)
		{
            return this.SettingsFacade.GetSiteSettings(appId);
		}

		/// <summary>
		/// Gets all settings in the sites namespace that resides in a specific namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="strNamespace">The namespace</param>
		[JsonRpcMethod(Idempotent = true)]
		public Privitix.Directory.Settings GetSiteSettingsByNamespace(int appId, string strNamespace)
		{
            return this.SettingsFacade.GetSiteSettingsByNamespace(appId, strNamespace);
		}

		/// <summary>
		/// Returns a specific setting from the site namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="valueName">The value name</param>
		[JsonRpcMethod(Idempotent = true)]
		public object GetSiteSetting(int appId, string valueName)
		{
            return this.SettingsFacade.GetSiteSetting(appId, valueName);
		}
        /// <summary>
        /// Sets a specific setting in the site namespace
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="valueName">The value name</param>
        /// <param name="value">The new value</param>
		[JsonRpcMethod]
		public bool SetSiteSetting(int appId, string valueName, object value)
		{
            bool bRetVal = true;
            this.SettingsFacade.SetSiteSetting(appId, valueName, value);
            return bRetVal;
        }

        /// <summary>
        /// Sets a specific encrypted text setting in the site namespace
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="valueName">The value name</param>
        /// <param name="strTextToEncrypt">The new value to be encrypted</param>
        [JsonRpcMethod]
        public bool SetSiteSettingEncryptText(int appId, string valueName, string strTextToEncrypt)
        {
            bool bRetVal = true;
            this.SettingsFacade.SetSiteSettingEncryptText(appId, valueName, strTextToEncrypt);
            return bRetVal;
        }

        /// <summary>
        /// Sets a specific setting from the site namespace (integer).
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="valueName">The value name</param>
        /// <param name="value">The new value</param>
		[JsonRpcMethod]
		public bool SetSiteSettingInt(int appId, string valueName, int value)
		{
            bool bRetVal = true;
            this.SettingsFacade.SetSiteSetting(appId, valueName, value);
            return bRetVal;
        }

        /// <summary>
        /// Sets a specific setting in the site namespace (float specific)
        /// </summary>
        /// <param name="appId">The application id</param>
        /// <param name="valueName">The value name</param>
        /// <param name="value">The new value</param>
		[JsonRpcMethod]
		public bool SetSiteSettingFloat(int appId, string valueName, double value)
		{
            bool bRetVal = true;
            this.SettingsFacade.SetSiteSetting(appId, valueName, value);
            return bRetVal;
        }

		/// <summary>
		/// Removes a setting from the site namespace
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="valueName">The value name</param>
		[JsonRpcMethod]
		public bool RemoveSiteSetting(int appId, string valueName)
		{
            bool bRetVal = true;
            this.SettingsFacade.RemoveSiteSetting(appId, valueName);
            return bRetVal;
		}

		#endregion

		#region Factorized Settings

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetFactorizedUserSettings(int appId, int iUserId, string[] strArrSettingKeys)
		{
            return this.SettingsFacade.GetFactorizedUserSettings(appId, iUserId, strArrSettingKeys);
        }

		#endregion

		#region App Clear Data

		/// <summary>
		/// Clears the IIS settings cache
		/// </summary>
		[JsonRpcMethod]
		public void ClearIISSettingsCache(int appId)
		{
            this.SettingsFacade.ClearIISSettingsCache(appId);
		}

		[JsonRpcMethod]
		public void ClearNMEAServiceSettingsCache(int appId)
		{
            this.SettingsFacade.ClearNMEAServiceSettingsCache(appId);
		}		
		#endregion


        protected virtual SettingsFacade SettingsFacade
        {
            get
            {
                if (m_SettingsFacade == null)
                {
                    m_SettingsFacade = new JsonSettingsFacade();
                }
                return m_SettingsFacade;
            }
        }    }    
}
