/*
 * Loads named locale resources from files matching a pattern anywhere under a directory tree and
 * caches them by name, then chooses the resource for a user, an application or the site. The
 * choice reads a settings key at each level and falls back to the next level, then to a default
 * name, and finally to a resource the subclass builds. The Set methods write the chosen name into
 * settings, reset the settings caches locally and on mirrors, then clear LocaleFactory's locale
 * cache so new locales pick it up. The file cache loads lazily on first lookup under a
 * ReaderWriterLock; clearing it can be pushed to other servers through the nested mirrorer, which
 * maps the type name back to a concrete manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NLog;

using Privitix.Directory;
using Privitix.Threading;

namespace Privitix.Localization
{
	/// <summary>
	/// Static fields in a generic class exist once per closed type, so LanguageManager and
	/// MeasurementManager keep separate caches while every instance of one manager shares a cache;
	/// whichever instance triggers loading decides which directory fills it.
	/// </summary>
	public abstract class LocaleManager<TResource, TResourceFile>
        where TResource : class, ILocaleResource
        where TResourceFile : ILocaleResourceFile<TResource>, new()
    {
		public class LocaleManagerMirrorer : IMirrored
		{
			// Local variables
			private Mirrorer _mirrorer;

			/// Mirrored Constructor
            public LocaleManagerMirrorer() { _mirrorer = new RPCMirrorer(this); this.EnableMirroring = true; }        

			#region IMirrored Events
			/// Going to Mirror Change
			public bool EnableMirroring { get; set; }

			/// The manager we use to mirror our data to
			public Mirrorer Mirrorer { get { return _mirrorer; } set { _mirrorer = value; } }
			#endregion IMirrored Events

			/// <summary>
			/// Sends the operation name and the concrete manager's full type name so the receiving
			/// side can pick the right manager to clear.
			/// </summary>
			public void TriggerClearResourceCache( string strResourceType )
			{
				this.Mirrorer.PropagateChanges( new MirroredMutatedArgument( this )
					.AddArgument( "operation", "ClearResourceCache" )
					.AddArgument( "strResourceType", strResourceType )
				);
			}

			/// Has Change
			public void HasMutated( MirroredMutatedArgument change )
			{
				string operation = change.GetArgument<string>( "operation" );

				// Mirrored changes with any other operation or an unknown type name are ignored.
				if( operation == "ClearResourceCache" )
				{
					String type = change.GetArgument<string>( "strResourceType" );

					// The receiving side clears with false; passing true would send the clear back
					// out to the mirrors again.
					if( type == typeof( LanguageManager ).FullName )
						new LanguageManager( null ).ClearResourceCache( false );
					else if( type == typeof( MeasurementManager ).FullName )
						new MeasurementManager( null ).ClearResourceCache( false );
					else if( type == typeof( TimeZoneManager ).FullName )
						new TimeZoneManager().ClearResourceCache( false );
				}
			}
		}

        private string m_strResourceDirectoryPath;

        protected abstract string FileSearchString { get; }
        protected abstract string DefaultResourceName { get; }

        protected abstract string UserResourceSettingsKey { get; }
        protected abstract string ApplicationResourceSettingKey { get; }
        protected abstract string SiteResourceSettingKey { get; }

        protected abstract TResource CreateFallbackResource();

        public LocaleManager( string strResourceDirectoryPath )
		{
			m_strResourceDirectoryPath = strResourceDirectoryPath;
		}

		public virtual string ResourcePath
		{
			get { return m_strResourceDirectoryPath; }
		}

        #region Searching User, Application, and Site folders
		public virtual TResource GetUserResource( User user, Application application )
		{
			return GetUserResource( user == null ? 0 : user.ID, application == null ? 0 : application.ID );
		}

		/// <summary>
		/// Example: user setting "fr" names no loaded resource, so with application 3 the result
		/// comes from GetApplicationResource, which itself falls back to the site; with application
		/// 0 it comes straight from GetSiteResource.
		/// </summary>
		public virtual TResource GetUserResource( int iUserID, int iApplicationID )
		{
			TResource result = default(TResource);

			string strUser = SettingsManager.GetUserSettings( iUserID ).GetValue( UserResourceSettingsKey ) as string;
			if( strUser != null )
			{
				result = GetResource( strUser );
			}

			// The two application-ID tests are complementary, so a null here is always replaced by
			// one of the two lookups below.
			if( result == null && iApplicationID > 0 )
			{
				result = GetApplicationResource( iApplicationID );
			}

			if( result == null && iApplicationID <= 0 )
			{
				result = GetSiteResource();
			}

			return result;
		}

		public virtual TResource GetApplicationResource( Application application )
		{
			return GetApplicationResource( application == null ? 0 : application.ID );
		}

		public virtual TResource GetApplicationResource( int iApplicationID )
		{
			TResource result = default(TResource);

			string strApplication = SettingsManager.GetApplicationSettings( iApplicationID ).GetValue( ApplicationResourceSettingKey ) as string;
			if( strApplication != null )
			{
				result = GetResource( strApplication );
			}

			if( result == null )
			{
				result = GetSiteResource();
			}

			return result;
		}

		/// <summary>
		/// Fallback order is the site setting, then DefaultResourceName, then
		/// CreateFallbackResource; null comes back only if that last step also returns null.
		/// </summary>
		public virtual TResource GetSiteResource()
		{
			TResource result = default(TResource);

			string strSite = SettingsManager.GetSiteSettings().GetValue( SiteResourceSettingKey ) as string;
			if( strSite != null )
			{
				result = GetResource( strSite );
			}

			if( result == null )
			{
				result = GetResource( DefaultResourceName );
				if( result == null )
				{
					m_nlog.Error( "Default Resource was not found. Name = {0}. Createa last fallback", DefaultResourceName );
					result = CreateFallbackResource();
					if( result == null )
					{
                        m_nlog.Error( "Even FallbackResource is null. Nothing more todo..." );
					}
				}
			}

			return result;
		}
        #endregion

        #region Setting User, Application, and Site resources
        public virtual void SetUserResource( TResource resource, User user )
        {
            SetUserResource( resource, user.ID );
        }

		public virtual void SetUserResource( TResource resource, int iUserID )
		{
			m_nlog.Info( "Setting new User Resource = {0} User = {1}", resource, iUserID );
			
			UserSettings userSettings = new UserSettings();
			userSettings.LoadByNamespaceAndUserID( Settings.WelmeRelServerNamespace, iUserID );

			// Convert.ToString turns an unset value into an empty string, so a missing key always
			// differs from a non-empty name and gets written; an unchanged name skips the write
			// and the cache resets.
			if( resource.Name != Convert.ToString( userSettings.GetValue( UserResourceSettingsKey ) ) )
			{
				userSettings.SetValue( UserResourceSettingsKey, resource.Name );
				userSettings.Update();

				SettingsManager.ResetUserSettingsCache( iUserID );
				// Resets the same user's settings cache on mirrored servers, which would otherwise
				// keep serving the old name.
				new SettingsManager.SettingsManagerMirrorer().TriggerResetUserSettingsCache( iUserID );
			}
			

			// Runs even when the name was unchanged, so the user's next CreateLocale rebuilds from
			// current data.
			LocaleFactory.ClearUserCache( iUserID );
		}

        public virtual void SetApplicationResource( TResource resource, Application application )
        {
            SetApplicationResource( resource, application.ID );
        }

        public virtual void SetApplicationResource( TResource resource, int iApplicationID )
        {
			m_nlog.Info( "Setting new Application Resource = {0} Application = {1}", resource, iApplicationID );
			
			ApplicationSettings applicationSettings = new ApplicationSettings();       
			applicationSettings.LoadByNamespaceAndAppID( Settings.WelmeRelServerNamespace, iApplicationID );
			if( resource.Name != Convert.ToString( applicationSettings.GetValue( ApplicationResourceSettingKey ) ) )
			{
				applicationSettings.SetValue( ApplicationResourceSettingKey, resource.Name );
				applicationSettings.Update();

				SettingsManager.ResetApplicationCache( iApplicationID );
				new SettingsManager.SettingsManagerMirrorer().TriggerResetApplicationCache( iApplicationID );
			}

			// The whole user locale cache is cleared because any cached user may inherit the
			// application's resource.
			LocaleFactory.ClearCache();
		}

		public virtual void SetSiteResource( TResource resource )
		{
			m_nlog.Info( "Setting new Site Resource = {0}", resource );
			
			SiteSettings siteSettings = new SiteSettings();
			siteSettings.LoadByNamespace( Settings.WelmeRelServerNamespace );
			if( resource.Name != Convert.ToString( siteSettings.GetValue( SiteResourceSettingKey ) ) )
			{
				siteSettings.SetValue( SiteResourceSettingKey, resource.Name );
				siteSettings.Update();

				SettingsManager.ResetSiteSettingsCache();
				new SettingsManager.SettingsManagerMirrorer().TriggerResetSiteSettingsCache();
			}
			
			LocaleFactory.ClearCache();
		}
        #endregion

#region FileCache Implementation
		private static bool m_bLoaded = false;
		private static Dictionary<string, TResource> m_diResourceCache = new Dictionary<string, TResource>();
		private static ReaderWriterLock m_rwLock = new ReaderWriterLock();
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Double-checked loading: the flag is read under the reader lock, then rechecked under the
		/// writer lock because another thread may have finished loading in between. Files with the
		/// same resource name overwrite each other, and the last one loaded wins.
		/// </summary>
		private void EnsureResources()
		{
			bool bLoaded = false;
			using( TimedReaderWriterLock.ReaderLock( m_rwLock, "LocaleManager.EnsureResources" ) )
			{
				bLoaded = m_bLoaded;
			}

			if( !bLoaded )
			{
				using( TimedReaderWriterLock.WriterLock( m_rwLock, "LocaleManager.EnsureResources" ) )
				{
					if( !m_bLoaded )
					{
                        m_diResourceCache = new Dictionary<string, TResource>();
                        foreach( TResource resource in RescanResources() )
						{
							m_diResourceCache[ resource.Name ] = resource;
						}
						m_bLoaded = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns the dictionary's live Values view; because clearing and reloading assign a new
		/// dictionary instead of emptying this one, a view already handed out keeps showing the old
		/// set.
		/// </summary>
		public virtual IEnumerable<TResource> GetResources()
		{
			IEnumerable<TResource> resources = null;
			EnsureResources();

			using( TimedReaderWriterLock.ReaderLock( m_rwLock, "LocaleManager.GetResources" ) )
			{
				resources = m_diResourceCache.Values;
			}

			return resources;
		}

		/// <summary>
		/// An unknown name leaves the default, null, so callers use null to mean "not found" and go
		/// on to their next fallback.
		/// </summary>
		public virtual TResource GetResource( string strResourceName )
		{
			TResource resource = default(TResource);
			EnsureResources();

			using( TimedReaderWriterLock.ReaderLock( m_rwLock, "LocaleManager.GetResource" ) )
			{
				m_diResourceCache.TryGetValue( strResourceName, out resource );
			}

			return resource;
		}
#endregion

		/// <summary>
		/// The lazy iterator runs inside EnsureResources' writer lock; a file that throws while
		/// loading is logged and skipped, and a null result is dropped.
		/// </summary>
		public virtual IEnumerable<TResource> RescanResources()
		{
			foreach( string strFileName in FindFiles( m_strResourceDirectoryPath, FileSearchString ) )
			{
				TResource resourceContainer = default(TResource);

				try
				{
                    TResourceFile resourceFile = new TResourceFile();
                    resourceContainer = resourceFile.LoadResource(strFileName);
				}
				catch( Exception x )
				{
                    m_nlog.Error("Error loading locale resource file = {0}", strFileName);
					m_nlog.ErrorException( "Error loading resource file", x );
				}

				if( resourceContainer != null )
				{
					yield return resourceContainer;
				}
			}
		}

		/// <summary>
		/// Iterative depth-first walk: the files of each directory are yielded before its
		/// subdirectories, which are popped in the reverse of GetDirectories order. A missing root
		/// is logged and yields nothing.
		/// </summary>
		protected virtual IEnumerable<string> FindFiles( string dir, string match )
		{
			DirectoryInfo directoryInfo;
			Stack<DirectoryInfo> dirInfoStack = new Stack<DirectoryInfo>();

			//seed the stack 
			dirInfoStack.Push( new DirectoryInfo( dir ) );

			while( dirInfoStack.Count > 0 )
			{
				//visit, pop, and descend stacked directories 
				directoryInfo = dirInfoStack.Pop(); 
				
				if( directoryInfo.Exists )
				{
					// Return files here
					FileInfo[] files = directoryInfo.GetFiles( match );
					if( files != null )
					{
						foreach( FileInfo fi in files )
						{
							yield return fi.FullName;
						}
					}

					//push all child directories to the dirInfoStack 
					DirectoryInfo[] childDirInfos = directoryInfo.GetDirectories(); 
					foreach( DirectoryInfo childDirInfo in childDirInfos )
					{
						dirInfoStack.Push( childDirInfo ); 
					}
				}
				else
				{
                    m_nlog.Error("Localization Resource directory not found: {0}", directoryInfo.FullName);
				}
			}
		}

        #region ICacheImplementation
        /// <param name="bPropagateChanges">Propagate the changes to its mirrors.</param>
        public void ClearResourceCache( bool bPropagateChanges )
        {
            ClearResourceCache();

            // The concrete runtime type name is sent so that mirrors clear the same manager type.
            if( bPropagateChanges )
                new LocaleManagerMirrorer().TriggerClearResourceCache( this.GetType().FullName );
        }

        /// <summary>
        /// Assigns a fresh dictionary and resets the flag, so the next lookup rescans the files.
        /// </summary>
        public virtual void ClearResourceCache()
		{
			using( TimedReaderWriterLock.WriterLock( m_rwLock, "LocaleManager.ClearResourceCache" ) )
			{
                m_diResourceCache = new Dictionary<string, TResource>();
				m_bLoaded = false;
			}
		}
        #endregion
    }
}
