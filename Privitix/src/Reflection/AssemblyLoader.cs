/*
 * Caches loaded assemblies by full name behind one process-wide instance. Callers get the instance
 * from GetAssemblyLoader and then call Load. A hit is read from the dictionary under the shared
 * reader lock. A miss is loaded through Assembly.Load and stored under the writer lock. The same
 * static lock guards both creating the instance and the dictionary.
 */
using System.Collections.Generic;
using System.Threading;
using System.Reflection;

using Privitix.Threading;

namespace Privitix.Reflection
{
	public class AssemblyLoader
	{
		private static ReaderWriterLock m_rwLock = new ReaderWriterLock();
		private static AssemblyLoader m_instance = null;

		public static AssemblyLoader GetAssemblyLoader()
		{
			// The second null test inside the writer lock stops two threads that both saw null
			// from each creating an instance.
			if( m_instance == null )
			{
				using( TimedReaderWriterLock.WriterLock( m_rwLock, "AssemblyLoader.GetAssemblyLoader" ) )
				{
					if( m_instance == null )
					{
						m_instance = new AssemblyLoader();
					}
				}
			}

			return m_instance;
		}

		private Dictionary<string, System.Reflection.Assembly> m_dictAssembly = null;

		private AssemblyLoader()
		{
			m_dictAssembly = new Dictionary<string, Assembly>();
		}

		public System.Reflection.Assembly Load( string strAssemblyName )
		{
			return this.Load( new AssemblyName( strAssemblyName ) );
		}

		public System.Reflection.Assembly Load( AssemblyName assemblyName )
		{
			Assembly assembly = null;

			// The lookup runs under the reader lock, so it cannot overlap a writer adding to the
			// dictionary.
			bool bFound;
			m_rwLock.AcquireReaderLock( Timeout.Infinite );
			try
			{
				bFound = m_dictAssembly.TryGetValue(assemblyName.FullName, out assembly);
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
			if ( !bFound )
			{
				using( TimedReaderWriterLock.WriterLock( m_rwLock, "AssemblyLoader.Load" ) )
				{
					if ( assembly == null )
					{
						assembly = Assembly.Load( assemblyName );
						m_dictAssembly[assemblyName.FullName] = assembly;
					}
				}
			}

			return assembly;
		}
	}
}
