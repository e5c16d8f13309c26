namespace WelmeRel.Online.Services.Directory 
{
	using System;
	using System.Collections.Generic;
	using Privitix.DAO;
	using Privitix.Directory;
	using Privitix.Directory.Security;
	using Privitix.Serialization;
	using Privitix.Web.Services;



	/// <summary>
	/// Read endpoints build their authorizer with false, and write endpoints with true. Reads go
	/// through SettingsManager's cache. Writes load fresh from storage, then reset the local cache
	/// and tell peer servers to reset theirs.
	/// </summary>
	public class SettingsFacade : ServiceFacadeBase
    {
		private readonly int _iSessionID;
		public SettingsFacade(int iSessionID)
		{
			_iSessionID = iSessionID;
		}

		protected override int GetSessionID { get { return _iSessionID; } }


		/// <summary>
		/// Gets all settings value for a user that correspond to specified key. 
		/// The result is a SerializationWrapper containing a list of the values with the name "settings".
		/// Only settings from UserSettings are returned and no inherited settings are considered.
		/// </summary>
		public SerializationWrapper GetFactorizedUserSettings(int iApplicationID, int iUserId, string[] strArrSettingKeys)
		{
			//Check permission
			Session session = base.GetSession(iApplicationID);

			// Authorization is for the requested user, not the caller, so reading another user's
			// settings depends on what UserSettingAuthorize allows.
			UserSettingAuthorize authorize = new UserSettingAuthorize(iUserId, false);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			//Get settings
			UserSettings settings = new UserSettings();
			settings.LoadByKey(Settings.WelmeRelServerNamespace, iUserId, strArrSettingKeys);

			List<SettingsItem> items = new List<SettingsItem>();
			string lastkey = string.Empty;
			// Keeps only the first item of each run of equal keys, and relies on items with the
			// same key being adjacent. For example, keys a, a, b, a yield a, b, a.
			foreach (SettingsItem item in settings)
			{
				if (item.key != lastkey)
					items.Add(item);
				lastkey = item.key;
			}

			return new SerializationWrapper(items, "settings");
		}

		
		
		/// <summary>
		/// Gets the ApplicationSettings for the current user on the requested application.
		/// </summary>
		/// <param name="iApplicationID"> The ID of the application.</param>
		/// <returns> The settings requested. This class has an indexer to get the setting values.</returns>
		public Settings GetApplicationSettings(int iApplicationID)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission
			ApplicationSettingAuthorize authorize = new ApplicationSettingAuthorize(iApplicationID, false);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			// Served from the SettingsManager cache, so it reflects storage only as of the last
			// cache reset.
			return SettingsManager.GetApplicationSettings(iApplicationID);
			
		}
		
		
		
		/// <summary>
		/// Gets a single specified ApplicationSettings value, out of the SettingsCollection, for the current user on the requested
		/// application.
		/// </summary>
		/// <param name="iApplicationID"> The ID of the application.</param>
		/// <param name="valueName"> The name of the value.</param>
		/// <returns> The value.</returns>
		public object GetApplicationSetting(int iApplicationID, string valueName)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission
			ApplicationSettingAuthorize authorize = new ApplicationSettingAuthorize(iApplicationID, false);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			ApplicationSettings settings = SettingsManager.GetApplicationSettings(iApplicationID);

			// Returns null both when the value is missing and when null is stored.
			return settings.GetValue(valueName);
		}
		
		
		
		/// <summary>
		/// Sets a single ApplicationSettings value, into the SettingsCollection, for the current user on the requested
		/// application.
		/// </summary>
		/// <param name="iApplicationID"> The ID of the application.</param>
		/// <param name="valueName"> The name of the value.</param>
		/// <param name="value"> The value.</param>
		/// <exception cref="DataValidationException"/>
		public void SetApplicationSetting(int iApplicationID, string valueName, object value)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission
			ApplicationSettingAuthorize authorize = new ApplicationSettingAuthorize(iApplicationID, true);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			
			ApplicationSettings settings = new ApplicationSettings();
			// Loaded directly from storage rather than the cache, so the comparison below sees the
			// stored value.
			settings.LoadByNamespaceAndAppID(Settings.WelmeRelServerNamespace, iApplicationID);

			// An unchanged value skips the write and both cache resets.
			if (IsNotEqual(value, settings.GetValue(valueName)))
			{
				settings.SetValue(valueName, value);
				settings.Update();

				// The local cache is reset before peers are told, so this server serves the new
				// value first.
				SettingsManager.ResetApplicationCache(iApplicationID);
				// Send a mirror message to mirrorers of the settingsmanager to reset their caches
				new SettingsManager.SettingsManagerMirrorer().TriggerResetApplicationCache(iApplicationID);
			}
		}
		
		
		/// <summary>
		/// Removes a single ApplicationSettings value, from the SettingsCollection, for the current user on the requested
		/// application.
		/// </summary>
		/// <param name="iApplicationID"> The ID of the application.</param>
		/// <param name="valueName"> The name of the value.</param>
		/// <exception cref="DataValidationException"/>
		/// <exception cref="DAOException"/>
		public void RemoveApplicationSetting(int iApplicationID, string valueName)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission
			ApplicationSettingAuthorize authorize = new ApplicationSettingAuthorize(iApplicationID, true);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			
			ApplicationSettings settings = new ApplicationSettings();
			settings.LoadByNamespaceAndAppID(Settings.WelmeRelServerNamespace, iApplicationID);
			// Update and the cache resets run even if the value was absent, so removing a missing
			// name still triggers resets everywhere.
			settings.RemoveValue(valueName);
			settings.Update();
			
			SettingsManager.ResetApplicationCache(iApplicationID);
			// Send a mirror message to mirrorers of the settingsmanager to reset their caches
			new SettingsManager.SettingsManagerMirrorer().TriggerResetApplicationCache(iApplicationID);
		}
		
		
		
		/// <summary>
		/// Gets the UserSettings for the current user on the requested application.
		/// </summary>
		/// <param name="iApplicationn"> The ID of the application.</param>
		/// <returns> The settings requested. This class has an indexer to get the settings values.</returns>
		/// <exception cref="AuthorizationException"/>
		public Settings GetUserSettings(int iApplicationID)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission
			UserSettingAuthorize authorize = new UserSettingAuthorize(session.UserID, false);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			return SettingsManager.GetUserSettings(session.UserID);
			
		}
		
		
		
		/// <summary>
		/// Gets a single specified UserSettings value, out of the SettingsCollection, for the current user on the requested
		/// application.
		/// </summary>
		/// <param name="iApplicationID"> The ID of the application.</param>
		/// <param name="valueName"> The name of the value.</param>
		/// <returns> The value.</returns>
		/// <exception cref="AuthorizationException"/>
		public object GetUserSetting(int iApplicationID, string valueName)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission
			UserSettingAuthorize authorize = new UserSettingAuthorize(session.UserID, false);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			UserSettings settings = SettingsManager.GetUserSettings(session.UserID);
			object value = settings.GetValue(valueName);

			// Falls back to application settings only when the user has no value and the caller
			// may read them. An unauthorised fallback is skipped without an exception.
			if (value == null)
			{
				ApplicationSettingAuthorize authorize_AppSettings = new ApplicationSettingAuthorize(iApplicationID, false);

				//check for global setting...
				if (authorize_AppSettings.Authorize(session))
				{
					ApplicationSettings settings_AppSettings = SettingsManager.GetApplicationSettings(iApplicationID);
					value = settings_AppSettings.GetValue(valueName);
				}
			}
			// A site value is returned only if neither user nor application gave a non-null value.
			// A stored null at one level does not stop the search.
			if (value == null)
			{
				SiteSettingAuthorize authorize_SiteSettings = new SiteSettingAuthorize(false);

				//check for site setting...
				if (authorize_SiteSettings.Authorize(session))
				{
					SiteSettings settings_SiteSettings = SettingsManager.GetSiteSettings();
					value = settings_SiteSettings.GetValue(valueName);
				}
			}
			
			// Null means no level gave a value, or the caller could not read the levels that might
			// hold one.
			return value;
		}
		
		
		
		/// <summary>
		/// Sets a single UserSettings value, into the SettingsCollection, for the current user on the requested
		/// application.
		/// </summary>
		/// <param name="iApplicationID"> The ID of the application.</param>
		/// <param name="valueName"> The name of the value.</param>
		/// <param name="value"> The value.</param>
		/// <exception cref="AuthorizationException"/>
		/// <exception cref="DataValidationException"/>
		public void SetUserSetting(int iApplicationID, string valueName, object value)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission
			UserSettingAuthorize authorize = new UserSettingAuthorize(session.UserID, true);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);


			UserSettings settings = new UserSettings();
			settings.LoadByNamespaceAndUserID(Settings.WelmeRelServerNamespace, session.UserID);

			// The comparison uses the stored user value only, not the inherited value from
			// application or site.
			if (IsNotEqual(value, settings.GetValue(valueName)))
			{
				settings.SetValue(valueName, value);
				settings.Update();

				SettingsManager.ResetUserSettingsCache(session.UserID);
				// Send a mirror message to mirrorers of the settingsmanager to reset their caches
				new SettingsManager.SettingsManagerMirrorer().TriggerResetUserSettingsCache(session.UserID);
			}
		}
		
		
		
		/// <summary>
		/// Removes a single UserSettings value, from the SettingsCollection, for the current user on the requested
		/// application.
		/// </summary>
		/// <param name="iApplicationID"> The ID of the application.</param>
		/// <param name="valueName"> The name of the value.</param>
		/// <exception cref="AuthorizationException"/>
		/// <exception cref="DataValidationException"/>
		/// <exception cref="DAOException"/>
		public void RemoveUsersSetting(int iApplicationID, string valueName)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission
			UserSettingAuthorize authorize = new UserSettingAuthorize(session.UserID, true);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);


			UserSettings settings = new UserSettings();
			settings.LoadByNamespaceAndUserID(Settings.WelmeRelServerNamespace, session.UserID);
			settings.RemoveValue(valueName);
			settings.Update();

			SettingsManager.ResetUserSettingsCache(session.UserID);
			// Send a mirror message to mirrorers of the settingsmanager to reset their caches
			new SettingsManager.SettingsManagerMirrorer().TriggerResetUserSettingsCache(session.UserID);
		}
		
		
		
		/// <summary>
		/// Gets a single specified value, out of the UserAndAppSettings object, and if there was no value in, it will
		/// look for it in the UserSettings and if there isn't a value there yet it will be resolved against the
		/// global object look like this, ApplicationSettings and in addition,
		/// the SettingsCollection in SiteSettings, for the current user 
		/// on the requested application.
		/// </summary>
		/// <param name="iApplicationID"> The ID of the application.</param>
		/// <param name="valueName"> The name of the value.</param>
		/// <returns> The value.</returns>
		/// <exception cref="AuthorizationException"/>
		public object GetUserAndAppSetting(int iApplicationID, string valueName)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission for UserSettings
			UserSettingAuthorize authorize = new UserSettingAuthorize(session.UserID, false);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			// Lookup order is user-and-application, then user, then application, then site. The
			// first non-null value wins.
			UserAndAppSettings settings = SettingsManager.GetUserAndAppSettings(session.UserID, iApplicationID);

			object value = settings.GetValue(valueName);

			// Reading user settings needs no further check, because the user-setting authorization
			// above already passed.
			if (value == null)
			{
				UserSettings settings_User = SettingsManager.GetUserSettings(session.UserID);
				value = settings_User.GetValue(valueName);
			}
			if (value == null)
			{
				ApplicationSettingAuthorize authorize_AppSettings = new ApplicationSettingAuthorize(iApplicationID, false);

				//check for global setting...
				if (authorize_AppSettings.Authorize(session))
				{
					ApplicationSettings settings_AppSettings = SettingsManager.GetApplicationSettings(iApplicationID);
					value = settings_AppSettings.GetValue(valueName);
				}
			}
			if (value == null)
			{
				SiteSettingAuthorize authorize_SiteSettings = new SiteSettingAuthorize(false);

				//check for global setting...
				if (authorize_SiteSettings.Authorize(session))
				{
					SiteSettings settings_SiteSettings = SettingsManager.GetSiteSettings();
					value = settings_SiteSettings.GetValue(valueName);
				}
			}			
			return value;
		}
		
		
		/// <summary>
		/// Sets a single UserAndAppSettings value, into the SettingsCollection, for the current user on the requested
		/// application.
		/// </summary>
		/// <param name="iApplicationID"> The ID of the application.</param>
		/// <param name="valueName"> The name of the value.</param>
		/// <param name="value"> The value.</param>
		/// <exception cref="AuthorizationException"/>
		/// <exception cref="DataValidationException"/>
		public void SetUserAndAppSetting(int iApplicationID, string valueName, object value)
		{
			Session session = base.GetSession(iApplicationID);

			//Check permission
			UserSettingAuthorize authorize = new UserSettingAuthorize(session.UserID, true);
			if (!authorize.Authorize(session))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);


			UserAndAppSettings settings = new UserAndAppSettings();
			settings.LoadByUserAndApp(Settings.WelmeRelServerNamespace, session.UserID, iApplicationID);

			if (IsNotEqual(value, settings.GetValue(valueName)))
			{
				settings.SetValue(valueName, value);
				settings.Update();

				// The local reset takes (user, application), but the mirror trigger takes
				// (application, user). Keep each order when editing.
				SettingsManager.ResetUserAndAppSettingsCache(session.UserID, iApplicationID);
				// Send a mirror message to mirrorers of the settingsmanager to reset their caches
				new SettingsManager.SettingsManagerMirrorer().TriggerResetUserAndAppSettingsCache(iApplicationID, session.UserID);
			}
		}
		

		/// <summary>
		/// Gets the SiteSettings for the requested site.
		/// </summary>
		/// <returns> The settings requested. This class has an indexer to get to the setting values.</returns>
		public Settings GetSiteSettings(int iApplicationID)
		{
			//Check permission
			SiteSettingAuthorize authorize = new SiteSettingAuthorize(false);
			// The authorization check comes first, so an unauthorised caller never receives the
			// cached site settings.
			if (!authorize.Authorize(base.GetSession(iApplicationID)))				
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			return SettingsManager.GetSiteSettings();
		}

		/// <summary>
		/// Gets the SiteSettings for the requested site.
		/// </summary>
		/// <param name="strNamespace"> The namespace the settings belongs to.</param>
		/// <returns> The settings requested. This class has an indexer to get to the setting values.</returns>
		/// <exception cref="AuthorizationException"/>
		public Settings GetSiteSettingsByNamespace(int iApplicationID, string strNamespace)
		{
			//Check permission
			SiteSettingAuthorize authorize = new SiteSettingAuthorize(false);
			// Authorization is checked before the namespace argument, so an unauthorised caller
			// gets AuthorizationException even with an empty namespace.
			if (!authorize.Authorize(base.GetSession(iApplicationID)))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			if (String.IsNullOrEmpty(strNamespace))
				throw new ArgumentException("Namespace can not be null or empty");

			SiteSettings settings = new SiteSettings();
			// Loaded directly from storage and never from the cache, so every call reads storage.
			settings.LoadByNamespace(strNamespace);
			return settings;
		}

		/// <summary>
		/// Gets a single specified SiteSettings value, out of the SettingsCollection.
		/// </summary>
		/// <param name="valueName"> The name of the value.</param>
		/// <returns> The value.</returns>
		/// <exception cref="AuthorizationException"/>
		public object GetSiteSetting(int iApplicationID, string valueName)
		{
			//Check permission
			SiteSettingAuthorize authorize = new SiteSettingAuthorize(false, valueName);
			if (!authorize.Authorize(base.GetSession(iApplicationID)))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			SiteSettings settings = SettingsManager.GetSiteSettings();

			return settings.GetValue(valueName);
		}
		/// <summary>
		/// Sets a single SiteSettings value into the SettingsCollection.
		/// </summary>
		/// <param name="valueName"> The name of the value.</param>
		/// <param name="value"> The value.</param>
		/// <exception cref="DataValidationException"/>
		public void SetSiteSetting(int iApplicationID, string valueName, object value)
		{
			//Check permission
			SiteSettingAuthorize authorize = new SiteSettingAuthorize(true, valueName);
			if (!authorize.Authorize(base.GetSession(iApplicationID)))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			SiteSettings settings = new SiteSettings();
			// Writes always go to the server namespace, unlike SetSiteSettingByNamespace.
			settings.LoadByNamespace(Settings.WelmeRelServerNamespace);

			if (IsNotEqual(value, settings.GetValue(valueName)))
			{
				settings.SetValue(valueName, value);
				settings.Update();

				SettingsManager.ResetSiteSettingsCache();
				// Send a mirror message to mirrorers of the settingsmanager to reset their caches
				new SettingsManager.SettingsManagerMirrorer().TriggerResetSiteSettingsCache();
			}
		}
		/// <summary>
		/// Sets a single SiteSettings value into the SettingsCollection.
		/// </summary>
		/// <param name="strNamespace"> The namespace the settings belongs to.</param>
		/// <param name="valueName"> The name of the value.</param>
		/// <param name="value"> The value.</param>
		/// <exception cref="AuthorizationException"/>
		/// <exception cref="DataValidationException"/>
		public void SetSiteSettingByNamespace(int iApplicationID, string strNamespace, string valueName, object value)
		{
			//Check permission
			SiteSettingAuthorize authorize = new SiteSettingAuthorize(true, valueName);
			if (!authorize.Authorize(base.GetSession(iApplicationID)))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace(strNamespace);

			if (IsNotEqual(value, settings.GetValue(valueName)))
			{
				settings.SetValue(valueName, value);
				settings.Update();

				// The site cache is reset whatever the namespace, so any namespace write clears
				// it.
				SettingsManager.ResetSiteSettingsCache();
				// Send a mirror message to mirrorers of the settingsmanager to reset their caches
				new SettingsManager.SettingsManagerMirrorer().TriggerResetSiteSettingsCache();
			}
		}

		public void SetSiteSettingEncryptText(int iApplicationID, string valueName, string strTextToEncrypt)
		{
		}

		/// <summary>
		/// Removes a single SiteSettings value of the SettingsCollection.
		/// </summary>
		/// <param name="valueName"> The name of the value.</param>
		/// <exception cref="AuthorizationException"/>
		public void RemoveSiteSetting(int iApplicationID, string valueName)
		{
			//Check permission
			SiteSettingAuthorize authorize = new SiteSettingAuthorize(true, valueName);
			if (!authorize.Authorize(base.GetSession(iApplicationID)))
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
			settings.RemoveValue(valueName);
			settings.Update();

			SettingsManager.ResetSiteSettingsCache();
			// Send a mirror message to mirrorers of the settingsmanager to reset their caches
			new SettingsManager.SettingsManagerMirrorer().TriggerResetSiteSettingsCache();
		}



		private static bool IsNotEqual(object value1, object value2) {
			// Null and non-null always count as different, and two nulls count as equal.
			if (value1 == null && value2 != null) { return true; }
			if (value2 == null && value1 != null) { return true; }
			if (value1 == null && value2 == null) { return false; }

			// Uses the runtime type's Equals, so equal numbers of different boxed types differ.
			// For example, 1 as int and 1 as long compare unequal, which causes a write.
			return !value1.Equals(value2);
		}
	}
}
