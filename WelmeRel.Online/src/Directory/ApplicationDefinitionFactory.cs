using System;
using System.Collections.Generic;

using NLog;

using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Threading;

using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Directory
{
	#region ApplicationDefinitionFactory

	/// <summary>
	/// Singleton factory which read load the application definitions
	/// from Application Definition Storage.
	/// </summary>
	public class ApplicationDefinitionFactory : TypeInstanceReader
	{
		#region Singleton member instance

		/// <summary>
		/// ClearSingleton replaces this instance. Callers that kept the old reference go on using
		/// its cache.
		/// </summary>
		static ApplicationDefinitionFactory m_appDefFactory = new ApplicationDefinitionFactory();
		static Logger m_nlog = LogManager.GetCurrentClassLogger();
		#endregion
		
		#region Public methods

		/// <summary>
		/// Access the <see cref="ApplicationDefinitionFactory"/> singleton instance.
		/// </summary>
		public static ApplicationDefinitionFactory GetFactory()
		{
			return ApplicationDefinitionFactory.m_appDefFactory;
		}

		/// <summary>
		/// Clear Singleton, read all ApplicationDefinitions once again
		/// </summary>
		public static void ClearSingleton()
		{
			// This uses the same lock as the lookups, so a replacement never happens in the middle
			// of a lookup. The new instance starts with an empty cache and reads the storage
			// again.
			using (TimedLock.Lock(typeof(ApplicationDefinitionFactory)))
			{
				ApplicationDefinitionFactory.m_appDefFactory = new ApplicationDefinitionFactory();
			}
		}
		#endregion

		#region Constructors

		public ApplicationDefinitionFactory() : base()
		{
			base.DaoBaseObject = (DAOReaderBase)GateDAOFactory.GetDAOFactory().GetApplicationDefinitionReaderDAO();
		}

		#endregion
		
		#region Class instance methods	

		/// <summary>
		/// An empty list means the cache has not been filled yet. If storage holds no types, every
		/// call reads the storage again.
		/// </summary>
		List<LoadableType> m_cachedLoadable = new List<LoadableType>();

		/// <summary>
		/// Resolves the specified application definition using the type loading system.
		/// </summary>
		/// <param name="tApplicationDefinition">The ApplicationDefinition type to resolve.</param>
		/// <returns>An instance of the specified type, null if the type is not found.</returns>
		public ApplicationDefinition ResolveApplicationDefinition(Type tApplicationDefinition)
		{
			using (TimedLock.Lock(typeof(ApplicationDefinitionFactory)))
			{
				ApplicationDefinition appDef = null;

				// The first call does not stop at a match, so the whole list is cached. If several
				// types match, the last one wins. A type whose Load throws is left out of this
				// cache.
				if (this.m_cachedLoadable.Count == 0)
				{
					foreach (LoadableType loadableAppObj in this.LoadLoadableTypes)
					{
						try
						{
							if (loadableAppObj.TypeName == tApplicationDefinition.FullName)
							{
								appDef = TypeManager.Load(loadableAppObj) as ApplicationDefinition;
							}
							this.m_cachedLoadable.Add(loadableAppObj);
						}
						catch (LoadException ex)
						{
							m_nlog.ErrorException(ex.GetType().FullName, ex);
							m_nlog.Error("Could not load AppicationDefinition of type = {0}", loadableAppObj);
						}
					}
				}
				else
				{
					// From the cache, the first match wins.
					foreach (LoadableType loadableAppObj in this.m_cachedLoadable)
					{
						try
						{
							if (loadableAppObj.TypeName == tApplicationDefinition.FullName)
							{
								appDef = TypeManager.Load(loadableAppObj) as ApplicationDefinition;
								break;
							}
						}
						catch (LoadException ex)
						{
							m_nlog.ErrorException(ex.GetType().FullName, ex);
							m_nlog.Error("Could not load AppicationDefinition of type = {0}", loadableAppObj);
						}
					}
				}

				return appDef;
			}
		}

		/// <summary>
		/// Gets the ApplicationDefinition for the specified application type.
		/// </summary>
		/// <param name="applicationType">The type to lookup an ApplicationDefinition for.</param>
		/// <returns>An ApplicationDefinition instance for the given type, null if none was found.</returns>
		public ApplicationDefinition GetApplicationDefinition (Type applicationType)
		{
			return GetApplicationDefinition( applicationType.FullName );
		}

		/// <summary>
		/// Gets the application definition instance for the specified application type from it's own loadable type.
		/// </summary>
		/// <param name="strTypeName">Full name of the application type.</param>
		/// <returns>Instance of the ApplicationDefinition type or null in case of error</returns>
		public ApplicationDefinition GetApplicationDefinition(String strTypeName)
		{
			using (TimedLock.Lock(typeof(ApplicationDefinitionFactory)))
			{
				ApplicationDefinition appDef = null;
				
				if(this.m_cachedLoadable.Count == 0)
				{
					// This path caches every type, including ones that fail to load.
					this.m_cachedLoadable = new List<LoadableType>(this.LoadLoadableTypes);
				}

				foreach (LoadableType loadableAppObj in this.m_cachedLoadable)
				{
					try
					{
						// Each call creates definitions in order until one applies to the type
						// name, logging and skipping any that fail to load.
						ApplicationDefinition def = TypeManager.Load(loadableAppObj) as ApplicationDefinition;
						if (def != null)
						{
							if (def.AppliesTo(strTypeName))
							{
								appDef = def;
								break;
							}
						}
					}
					catch (LoadException ex)
					{
						m_nlog.ErrorException(ex.GetType().FullName, ex);
						m_nlog.Error("Could not load AppicationDefinition of type = {0}", loadableAppObj);
					}
				}

				return appDef;
			}
		}

		#endregion

		#region Overrides

		protected override int GetInstanceID( Dictionary<String, object> dicArguments )
		{
			// The arguments are ignored; this always returns 0.
			return 0;
		}
		#endregion
	}

	#endregion
}
