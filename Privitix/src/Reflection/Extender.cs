/*
 * Base for plugins that add behaviour to another type. On first use, every registered Extender
 * subclass is instantiated to read the full type name it targets, and the name–type pairs are
 * cached in a static read-only list. Extend filters that list by typeof(T).FullName and runs
 * DoExtend on the instance TypeManager.Load returns for each match. ClearCache drops the list so
 * the next call rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

using NLog;

using Privitix.Collections;
using Privitix.Functional.Linq;
using Privitix.Threading;

namespace Privitix.Reflection
{
	[BaseType( Description = "Plugin extender." )]
	public abstract class Extender : ILoadable
	{
		private readonly static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		private readonly static ReaderWriterLock m_lock = new ReaderWriterLock();
		private static ReadOnlyCollection<KeyValuePair<string, LoadableType>> m_listTypes = null;
		private static IEnumerable<LoadableType> m_GetExtenderFor( Type type )
		{
			var extenders = m_listTypes;

			// Only the reference read is locked; building runs outside the lock and publishes the
			// finished list under the writer lock.
			using( TimedReaderWriterLock.ReaderLock( m_lock, "GetExtenderFor - Read" ) )
			{
				extenders = m_listTypes;
			}

			if( extenders == null )
			{
				var extones = new List<KeyValuePair<string, LoadableType>>();

				TypeCollection typec = new TypeCollection();
				typec.LoadByBaseType( typeof( Extender ) );

				foreach( LoadableType ext in typec )
				{
					try
					{
						Extender extender = ( Extender )TypeManager.Load( ext, false );
						extones.Add( new KeyValuePair<string, LoadableType>( extender.ExtendedType, ext ) );
					}
					catch( Exception ex )
					{
						m_nlog.ErrorException( "Error creating extender type when loading cache: ", ex );
					}
				}

				extenders = extones.AsReadOnly();

				using( TimedReaderWriterLock.WriterLock( m_lock, "GetExtenderFor - Write" ) )
				{
					m_listTypes = extenders;
				}
			}


			foreach( var extender in extenders )
			{
				if( extender.Key == type.FullName )
				{
					yield return extender.Value;
				}
			}
		}

		public static void ClearCache()
		{
			using( TimedReaderWriterLock.WriterLock( m_lock, "ClearCache" ) )
			{
				m_listTypes = null;
			}
		}

		protected abstract void DoExtend( IExtensible extensible );
		protected abstract string ExtendedType
		{
			get;
		}

		public static void Extend<T>( T extensible ) where T : IExtensible
		{
			// Matching uses the compile-time T, so an object passed as its base type gets the base
			// type's extenders.
			foreach( LoadableType extender in m_GetExtenderFor( typeof( T ) ) )
			{
				Extender ext = TypeManager.Load( extender ) as Extender;
				if( ext != null )
				{
					ext.DoExtend( extensible );
				}
			}

		}

		#region ILoadable memebers

		public virtual List<Type> Dependencies { get { return null; } }

		public void Install( LoadableType loadableType ) { }

		public void Upgrade( LoadableType loadableType ) { }

		public void Load( LoadableType loadableType ) { }

		#endregion
	}
}
