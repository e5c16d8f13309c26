using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Nmea.Command;
using WelmeRel.Client;
namespace WelmeRel.Directory.Service
{
    /// <summary>
    ///  Summary description for Settings
    /// </summary>
    public abstract class SettingsFacade : GateFacade
    {
        /// <summary>
        /// Get all the settings for a user in a factorized format. Used for example by the mixed settings form,
        /// which can list the current value of a setting and the value given higher in the hierarchy. The result
        /// is only the settings that actually have a value defined, and the same setting key can appear multiple
        /// times with data on different levels
        /// </summary>
        /// <param name="iApplicationID">The application that is used within the session</param>
        /// <param name="iUserId">User to extract settings for</param>
        public Privitix.Serialization.SerializationWrapper GetFactorizedUserSettings(int iApplicationID, int iUserId,string[] strArrSettingKeys)
        {
            // Every method here authorizes against the session for the passed application before
            // touching any settings; keep the check ahead of any read or write so an unauthorized
            // caller never reaches the settings store.
            Session session = GetSession(iApplicationID);

            // The read flag is false here, so only read rights are needed for the given user,
            // which may differ from the logged in user.
            UserSettingAuthorize auth = new UserSettingAuthorize(iUserId, false);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            UserSettings settings = new UserSettings();
            // Only the requested keys are loaded in the server namespace; the loop below depends
            // on items with the same key arriving next to each other.
            settings.LoadByKey(Settings.WelmeRelServerNamespace, iUserId,strArrSettingKeys);
            List<SettingsItem> resList = new List<SettingsItem>();
            // Starts empty so the first item is always kept unless its key is itself empty.
            string iPrevName = string.Empty;
            foreach (SettingsItem item in settings)
            {
                // Keeps the first item of each run of equal keys and drops the rest. For keys A,
                // A, B, A the result is A, B, A, so a key that is not contiguous appears again.
                if (item.key != iPrevName)
                    resList.Add(item);
                iPrevName = item.key;
            }
            return new Privitix.Serialization.SerializationWrapper(resList, "settings");
        }
        /// <summary>
        /// Get all settings defined on the ApplicationSettings level. Will only return values set explicity at
        /// this level. If a setting is not defined here it will not be returned.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public Privitix.Directory.Settings GetApplicationSettings(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            ApplicationSettingAuthorize auth = new ApplicationSettingAuthorize(iApplicationID, false);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Returns only values set explicitly on the application level; inherited values are
            // not merged in.
            return SettingsManager.GetApplicationSettings(iApplicationID);
        }
        /// <summary>
        /// Get the value of a particular setting. Will only look at values set on the ApplicationSettings level,
        /// and only return it if it has been set explicity there. If the value is not found null is returned
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public object GetApplicationSetting(int iApplicationID, string valueName)
        {
            Session session = GetSession(iApplicationID);

            ApplicationSettingAuthorize auth = new ApplicationSettingAuthorize(iApplicationID, false);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ApplicationSettings settings = SettingsManager.GetApplicationSettings(iApplicationID);
            // Null means the key has no explicit value on this level, not that the stored value is
            // null.
            return settings.GetValue(valueName);
        }
        /// <summary>
        /// Set a value for a setting key on the Application Settings level. This is the highest level in Settings.
        /// </summary>
        /// <param name="appId">The application that is used within the session</param>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        public void SetApplicationSetting(int iApplicationID, string valueName, object value)
        {
            Session session = GetSession(iApplicationID);

            // Passing true asks for write rights, which are stricter than the read rights used by
            // the getters.
            ApplicationSettingAuthorize auth = new ApplicationSettingAuthorize(iApplicationID, true);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ApplicationSettings settings = SettingsManager.GetApplicationSettings(iApplicationID);
            // The lock covers both the change and the Update so that another writer cannot persist
            // a half applied state of the shared settings object.
            using (Privitix.Threading.TimedLock.Lock(settings))
            {
                settings.SetValue(valueName, value);
                settings.Update();
            }
            // The cache is reset only after Update succeeds; if Update throws, the cache keeps the
            // old value.
            SettingsManager.ResetApplicationCache(iApplicationID);
        }
        /// <summary>
        /// Remove a explicitly set value on the ApplicationSettings level.
        /// </summary>
        /// <param name="appId">The application that is used within the session</param>
        /// <param name="valueName"></param>
        public void RemoveApplicationSetting(int iApplicationID, string valueName)
        {
            Session session = GetSession(iApplicationID);

            ApplicationSettingAuthorize auth = new ApplicationSettingAuthorize(iApplicationID, true);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ApplicationSettings settings = SettingsManager.GetApplicationSettings(iApplicationID);
            using (Privitix.Threading.TimedLock.Lock(settings))
            {
                settings.RemoveValue(valueName);
                settings.Update();
            }
            // Removing a value that is not set still persists and resets the cache.
            SettingsManager.ResetApplicationCache(iApplicationID);
        }

        /// <summary>
        /// Get all settings defined on the UserSettings level for the logged in user. 
        /// Will only return values set explicity at this level. If a setting is not defined 
        /// here it will not be returned.
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        public Privitix.Directory.Settings GetUserSettings(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            // User level calls always act on the session user, so a client cannot reach another
            // user's settings through these methods.
            UserSettingAuthorize auth = new UserSettingAuthorize(session.UserID, false);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            return SettingsManager.GetUserSettings(session.UserID);
        }

        /// <summary>
        /// Get the value of a particular setting for the logged in user. 
        /// Will only look at values set on the UserSettings level, and only return it if it has been set 
        /// explicity there. If the value is not found null is returned
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<param name="valueName"></param>
        public object GetUserSetting(int iApplicationID, string valueName)
        {
            Session session = GetSession(iApplicationID);

            UserSettingAuthorize auth = new UserSettingAuthorize(session.UserID,false);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            UserSettings settings = SettingsManager.GetUserSettings(session.UserID);
            return settings.GetValue(valueName);
        }
        /// <summary>
        /// Set the value for a particular setting for the user logged in. Value will be set at the UserSettings
        /// level and will only apply if it the same user that is logged in that also requests the setting. Note that this
        /// is the setting which has the lowest priority compared to all other levels, and will be overridden if the setting
        /// has a value set at a higher level.
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<param name="value">The user that is logged in</param>
        ///<returns>Value will be set at the UserSettings level and will only apply if it the same user that is logged in that also requests the setting.</returns>
        public void SetUserSetting(int iApplicationID, string valueName, object value)
        {
            Session session = GetSession(iApplicationID);

            UserSettingAuthorize auth = new UserSettingAuthorize(session.UserID, true);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            UserSettings settings = SettingsManager.GetUserSettings(session.UserID);
            using (Privitix.Threading.TimedLock.Lock(settings))
            {
                settings.SetValue(valueName, value);
                settings.Update();
            }
            // Only this user's cache is cleared, so application and site caches are left as they
            // were.
            SettingsManager.ResetUserSettingsCache(session.UserID);
        }

        /// <summary>
        /// Remove a explicitly set value for the logged in user on the UserSettings level.
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<returns>Remove a explicitly set value for the logged in user on the UserSettings level.</returns>
        public void RemoveUsersSetting(int iApplicationID, string valueName)
        {
            Session session = GetSession(iApplicationID);

            UserSettingAuthorize auth = new UserSettingAuthorize(session.UserID, true);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            UserSettings settings = SettingsManager.GetUserSettings(session.UserID);
            using (Privitix.Threading.TimedLock.Lock(settings))
            {
                settings.RemoveValue(valueName);
                settings.Update();
            }
            SettingsManager.ResetUserSettingsCache(session.UserID);
        }
        /// <summary>
        /// Get a users setting for the currently used logged in user and application
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<param name="valueName">The value to get</param>
        ///<returns>Remove a explicitly set value for the logged in user on the UserSettings level.</returns>
        public object GetUserAndAppSetting(int iApplicationID, string valueName)
        {
            Session session = GetSession(iApplicationID);

            UserSettingAuthorize auth = new UserSettingAuthorize(session.UserID, false);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            UserAndAppSettings settings = SettingsManager.GetUserAndAppSettings(session.UserID, iApplicationID);
            // The combined user and application level is checked first.
            object value=settings.GetValue(valueName);
            //Make a fallover to user level Settings if nothing in user and application
            if (value == null)
            {
                UserSettings userSettings = SettingsManager.GetUserSettings(session.UserID);
                value = userSettings.GetValue(valueName);
            }
            return value;
        }
        /// <summary>
        /// Set a users setting for the currently used logged in user and application
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<param name="valueName">The value to set</param>
        ///<returns>Set a users setting for the currently used logged in user and application</returns>
        public void SetUserAndAppSetting(int iApplicationID, string valueName, object value)
        {
            Session session = GetSession(iApplicationID);

            UserSettingAuthorize auth = new UserSettingAuthorize(session.UserID, true);
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            UserAndAppSettings settings = SettingsManager.GetUserAndAppSettings(session.UserID, iApplicationID);
            using (Privitix.Threading.TimedLock.Lock(settings))
            {
                settings.SetValue(valueName, value);
                settings.Update();
            }
            // Only the combined user and application cache is reset; the plain user level cache is
            // not touched.
            SettingsManager.ResetUserAndAppSettingsCache(session.UserID, iApplicationID);
        }
        /// <summary>
        /// Get all settings defined on the Site level. 
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<returns>Get all settings defined on the Site level. </returns>
        /// <returns></returns>
        public Privitix.Directory.Settings GetSiteSettings(int iApplicationID)
        {
            SiteSettingAuthorize auth = new SiteSettingAuthorize(false);
            // Site settings are global, so the application id serves only to resolve the session
            // for authorization.
            if (!auth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            return SettingsManager.GetSiteSettings();
        }

        /// <summary>
        /// Get all settings defined on the Site level with the specified namespace. 
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<returns>Get all settings defined on the Site level. </returns>
        /// <returns></returns>
        public Privitix.Directory.Settings GetSiteSettingsByNamespace(int iApplicationID, string strNamespace)
        {
            SiteSettingAuthorize auth = new SiteSettingAuthorize(false);
            if (!auth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            // The namespace is checked after authorization, so an unauthorized caller gets the
            // authorization error even with a bad namespace.
            if (string.IsNullOrEmpty(strNamespace))
            {
                throw new ArgumentException("Namespace can not be null or empty");
            }
            else
            {
                // Loads a fresh instance directly instead of using the cached site settings, so
                // the result reflects the stored state.
                SiteSettings settings = new SiteSettings();
                settings.LoadByNamespace(strNamespace);
                return settings;
            }
        }

        /// <summary>
        /// Get a value for a specific valueName
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<param name="valueName"></param>
        ///<returns>Get a value for a specific valueName</returns>
        public object GetSiteSetting(int iApplicationID, string valueName)
        {
            SiteSettingAuthorize auth = new SiteSettingAuthorize(false);
            if (!auth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            SiteSettings settings = SettingsManager.GetSiteSettings();
            return settings.GetValue(valueName);
        }
        /// <summary>
        /// Set a value for a specific valueName
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<param name="valueName"></param>
        ///<param name="value"></param>
        ///<returns></returns>
        public void SetSiteSetting(int iApplicationID, string valueName, object value)
        {
            SiteSettingAuthorize auth = new SiteSettingAuthorize(true);
            if (!auth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            SiteSettings settings = SettingsManager.GetSiteSettings();
            using (Privitix.Threading.TimedLock.Lock(settings))
            {
                settings.SetValue(valueName, value);
                settings.Update();
            }
            SettingsManager.ResetSiteSettingsCache();
        }
        /// <summary>
        /// Encrypt a text with the system AES key and store it as a Site level setting.
        /// </summary>
        ///<param name="appId">The application that is used within the session</param>
        ///<param name="valueName"></param>
        ///<param name="strTextToEncrypt"></param>
        ///<returns></returns>
        public void SetSiteSettingEncryptText(int iApplicationID, string valueName, string strTextToEncrypt)
        {
            SiteSettingAuthorize auth = new SiteSettingAuthorize(true);
            if (!auth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            SiteSettings settings = SettingsManager.GetSiteSettings();

            using (Privitix.Threading.TimedLock.Lock(settings))
            {

                // The key is read inside the lock, and nothing is written when it is absent.
                string strSystemAESKey = CryptoHelper.GetSystemAESKey();
                if (strSystemAESKey != null)
                {
                    //
                    // Encrypt
                    //
                    string strEncryptedString = Privitix.Crypto.AESCrypto.Encrypt(strTextToEncrypt, strSystemAESKey);
                    //
                    // set encrypted value in database
                    //
                    settings.SetValue(valueName, strEncryptedString);
                    settings.Update();
                }
                else
                {
                    // When the key is missing the exception leaves the lock, and the cache reset
                    // below does not run.
                    throw new Privitix.DAO.NotFoundException("No system AES key setting found.");
                }
            }
            SettingsManager.ResetSiteSettingsCache();
        }

        /// <summary>
        /// Remove a setting
        /// 
        ///<param name="appId">The application that is used within the session</param>
        /// 
        /// </summary>
        public void RemoveSiteSetting(int iApplicationID, string valueName)
        {
            SiteSettingAuthorize auth = new SiteSettingAuthorize(true);
            if (!auth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            SiteSettings settings = SettingsManager.GetSiteSettings();
            using (Privitix.Threading.TimedLock.Lock(settings))
            {
                settings.RemoveValue(valueName);
                settings.Update();
            }
            SettingsManager.ResetSiteSettingsCache();
        }
        /// <summary>
        /// Clears the iis settings cache. 
        /// </summary>
        /// <param name="iApplicationID">The application that is used within the session</param>
        /// <returns></returns>
        public void ClearIISSettingsCache(int iApplicationID)
        {
            SiteSettingAuthorize siteSetting = new SiteSettingAuthorize(true);
            if (!siteSetting.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Flushes every settings cache in this process. Write rights are required even though
            // no value changes.
            SettingsManager.ResetAllCaches();
        }
        public void ClearNMEAServiceSettingsCache(int iApplicationID)
        {
            SiteSettingAuthorize siteSetting = new SiteSettingAuthorize(true);
            if (!siteSetting.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Connects to the NMEA service over TCP so that service flushes its own settings
            // cache; resetting the local caches does not reach it.
            WelmeRelClientCmd cmd = new WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());
            // Logs in as the current session user. The null third argument is passed as is.
            cmd.Connect("TRUST", Privitix.Directory.Session.CurrentSession.User.Username, null);

            Cache command = new Cache(new SettingsManager(), ICacheAction.Clear, null);
            // If the command throws, Disconnect is not reached.
            cmd.CmdToServer(command);
            cmd.Disconnect();
        }
    }
}
