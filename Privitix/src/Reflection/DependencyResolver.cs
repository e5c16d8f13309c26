/*
 * Orders loadable types so that each comes after the types it depends on. Each input is
 * instantiated once per call through TypeManager.Load. Inputs with no dependencies go straight to
 * the result and the others into a queue; inputs whose dependencies can't be read are dropped. A
 * dequeued type is appended once all its dependencies are placed; otherwise its unplaced
 * dependencies and then the type itself are re-queued. A counter, reset on every placement, throws
 * DependencyException after 1000 unresolved dequeues in a row.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace Privitix.Reflection
{

	public class DependencyResolver
	{
		static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private static int m_iCircularThreadshold = 1000;
		/// <summary>
		/// Keys compare by type name through LoadableType.Equals, so entries built from a Type and
		/// from stored rows share one slot.
		/// </summary>
		private static Dictionary<LoadableType, ILoadable> m_cachedInstances = new Dictionary<LoadableType, ILoadable>();
		
		public static List<LoadableType> ResolveInstallOrder( List<LoadableType> loadables )
		{
			m_cachedInstances.Clear();

			List<LoadableType> lstToReturn = new List<LoadableType>();
			Queue<LoadableType> queDependencies = new Queue<LoadableType>();

			foreach( LoadableType lt in loadables )
			{
				ILoadable instance = m_getILoadable( lt );
				List<Type> typeDependency = null;

				if( m_TryGetDependency( instance, out typeDependency ) )
				{
					if( typeDependency.Count == 0 )
					{
						lstToReturn.Add( lt );
					}
					else
					{
						queDependencies.Enqueue( lt );
					}
				}
			}

			int iCircularDependencyThreshold = m_iCircularThreadshold;

			while( queDependencies.Count > 0 )
			{
				LoadableType lt = queDependencies.Dequeue();
				ILoadable instance = m_getILoadable( lt );

				try
				{
					bool bDependencyResolved = true;
					if( instance != null && instance.Dependencies != null )
					{
						foreach( Type type in m_getILoadable(lt).Dependencies )
						{
							LoadableType ltDependency = new LoadableType( type );
			
							// Example: A depends on B, and B has none; when A is dequeued, B is
							// placed, A stays resolved and is placed after it.
							if( ( ( m_getILoadable( ltDependency ).Dependencies  == null || m_getILoadable( ltDependency ).Dependencies.Count  == 0 )
								)
								&& !lstToReturn.Contains( ltDependency ) )
							{
								iCircularDependencyThreshold = m_iCircularThreadshold;

								// replace instance version due to locked cache
								int i = loadables.IndexOf( ltDependency );

								// The input entry replaces one built from a bare Type, which
								// carries no load arguments or IDs.
								if( i > -1 )
									ltDependency = loadables[i];

								lstToReturn.Add( ltDependency );
							}
							else if( !lstToReturn.Contains( ltDependency ) )
							{
								bDependencyResolved = false;
								queDependencies.Enqueue( ltDependency );
							}
						}
					}

					if( !bDependencyResolved ) {
						if( --iCircularDependencyThreshold == 0 )
						{
							string strDeps = string.Empty;

							while( queDependencies.Count > 0 )
								strDeps += "[" + queDependencies.Dequeue().ToString() + "]";

							throw new DependencyException( "Circular reference detected. Sequence = " + strDeps );
						}

						queDependencies.Enqueue( lt );
					}
					else if( !lstToReturn.Contains( lt ) ) {
						iCircularDependencyThreshold = m_iCircularThreadshold;
						lstToReturn.Add( lt );
					}
				}
				catch( DependencyException )
				{
					throw;
				}
				catch( Exception ex )
				{
					// Other failures, such as a dependency that failed to load, drop the type
					// instead of re-queuing it.
					m_nlog.ErrorException( "One of the the sub dependent typ could not be resolved.", ex );

					if( lstToReturn.Contains( lt ) )
					{
						lstToReturn.Remove( lt );
					}
				}
			}

			// Dependencies that weren't among the inputs are removed, so only requested types come
			// back.
			lstToReturn.RemoveAll( delegate( LoadableType lt )
			{
				return !loadables.Contains( lt );
			} );

			return lstToReturn;
		}

		private static bool m_TryGetDependency( ILoadable loadable, out List<Type> deps )
		{
			deps = new List<Type>();

			try
			{
				List<Type> typeDependency = loadable.Dependencies;

				if( typeDependency != null && typeDependency.Count > 0 )
				{
					deps = typeDependency;
				}

				return true;
			}
			catch( Exception ex )
			{
				m_nlog.ErrorException( string.Format( "Error while resolving dpendency for ILoadable: {0}. Message: {1}",
					loadable == null ? "[null]" : loadable.ToString(),
					ex.Message ),
					ex );

				return false;
			}
		}

		/// <summary>
		/// A failed load is logged, returns null and isn't cached, so it is tried again on the next
		/// request.
		/// </summary>
		private static ILoadable m_getILoadable( LoadableType lt )
		{
			ILoadable loadable = null;

			try
			{
				if( m_cachedInstances.ContainsKey( lt ) )
				{
					loadable = m_cachedInstances[lt];
				}
				else
				{
					loadable = TypeManager.Load( lt, false );
					m_cachedInstances[lt] = loadable;
				}
			}
			catch( Exception ex )
			{
				m_nlog.ErrorException( string.Format( "Error loading ILoadable during Dependency Resolving LoadableType = {0}", lt ), ex );
			}

			return loadable;
		}
	}
}
