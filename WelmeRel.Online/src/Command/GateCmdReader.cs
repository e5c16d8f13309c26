using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Threading;

using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.DAO;
using Privitix.Reflection;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Command.DAO;
using WelmeRel.Online.Command.Outgoing;

using Privitix.Threading;

namespace WelmeRel.Online.Command
{
	/// <summary>
	/// This instance should be used to read the gate commands used in the handler and user session.
	/// </summary>
	public sealed class GateCmdReader : TypeInstanceReader, ICache
	{
		/// <summary>
		/// The DAO object is set by the constructor; the cast assumes the factory returns a
		/// GateCmdReaderDAOSQL.
		/// </summary>
		private GateCmdReaderDAOSQL m_DAO
		{
			get { return (GateCmdReaderDAOSQL)DaoBaseObject; }
		}
		
		#region Singleton
		private static GateCmdReader m_cmdReader = null;
		private static object m_oSingletonLock = new object();
		
		/// <summary>
		/// Return singleton for this instance.
		/// </summary>
		public static GateCmdReader GetSingleton()
		{
			// Double-checked locking: the outer check skips the lock once the instance exists, and
			// the inner check stops two threads that both saw null from each building one.
			if ( m_cmdReader == null ) 
			{
				using (TimedLock.Lock(m_oSingletonLock, "GateCmdReader.GetSingleton()"))
				{
					if ( m_cmdReader == null )
						m_cmdReader = new GateCmdReader();
				}
			}

			return m_cmdReader;
		}

		/// <summary>
		/// Clears singleton.
		/// </summary>
		public static void ClearSingleton()
		{
			// The next GetSingleton call builds a new reader, which starts with empty caches, so
			// definitions are loaded from the store again.
			m_cmdReader = null;
		}	
		#endregion Singleton
		
		/// <summary>
		/// One lock guards all four caches and every DAO query, because the DAO holds its query
		/// parameters as shared state between SetParameters and the enumeration.
		/// </summary>
		private ReaderWriterLock m_rwLock = new ReaderWriterLock();

		/// <summary>
		/// Outgoing types are cached per protocol ID, then by command name; incoming types live
		/// under the fixed "WelmeRel" and "WelmeRelRet" namespaces.
		/// </summary>
		private Dictionary<string, Dictionary<string, LoadableType>> m_dicOutgoing = new Dictionary<string, Dictionary<string, LoadableType>>();
		private Dictionary<string, LoadableType> m_dicIncomingExeTypeInfo = new Dictionary<string, LoadableType>();
		private Dictionary<string, LoadableType> m_dicIncomingRetTypeInfo = new Dictionary<string, LoadableType>();
		private Dictionary<int, LoadableType> m_dicAllByID = new Dictionary<int, LoadableType>();

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		
		/// <summary>
		/// Constructor.
		/// </summary>
		public GateCmdReader()            
		{
			DaoBaseObject = GateDAOFactory.GetDAOFactory().GetGateCmdReaderDAO();
		}

		/// <summary>
		/// Return Instance ID.
		/// </summary>
		protected override int GetInstanceID(Dictionary<string, object> dicArguments)
		{
			// Throws if the row has no "gate_command_id" or its value is not a boxed int.
			return (int)dicArguments["gate_command_id"];
		}

		/// <summary>
		/// Loads a command by its store ID. The full Init runs only for an outgoing command given
		/// an FRCMD; otherwise the short Init is used.
		/// </summary>
		public GateCmd GetCmd(int iGateCmdID, CmdBase cmd, ROUTE route)
		{
			// A fresh instance is loaded on each call, so the Init below never touches a shared
			// object.
			GateCmd cmdRet = m_GetType(iGateCmdID);
			if ( cmdRet != null )
			{
				OutgoingCmd outCmd = cmdRet as OutgoingCmd;
				FRCMD frCmd = cmd as FRCMD;

				if ( outCmd != null && frCmd != null )
				{
					outCmd.Init(null, frCmd, null, route, null);
				}
				else
				{
					cmdRet.Init(null, cmd);
				}
			}

			return cmdRet;
		}
		
		/// <summary>
		/// Returns an outgoing command, based on the front command.
		/// </summary>
		/// <param name="connIncoming">Incomming connection. This may be a WelmeRel or other type of connection.</param>
		/// <param name="frcmd">A frcmd from the incoming stream.</param>
		/// <param name="devTarget">The target device.</param>
		/// <param name="route">The route.</param>
		/// <returns>Return a command if there is one for the device. If not return null.</returns>
		public OutgoingCmd GetOutgoingCmd(NmeaConnection connIncoming, FRCMD frcmd, Device devTarget, ROUTE route)
		{
			GateCmd cmdRet = null;
			OutgoingCmd iOutputCmdRet = null;
			Dictionary<string, LoadableType> dicTargetTypes = null;

			if ( devTarget != null && frcmd != null )
			{

                string strProtocolID = devTarget.ProtocolID;
                if (strProtocolID == null)
                {
                    throw new InvalidOperationException("ProtocolID not set for device ID: " + devTarget.ID);
                }

				// Look this up
				using ( TimedReaderWriterLock.ReaderLock(m_rwLock, "GateCmdReader.GetOutgoingCmd(1)"))
				{
                    // A protocol with no entry yet gets an empty dictionary below, which m_GetType
                    // fills on first use.
                    if (m_dicOutgoing.ContainsKey(strProtocolID))
                    {
                        dicTargetTypes = m_dicOutgoing[strProtocolID];
                    }
				}

				if ( dicTargetTypes == null )
				{
					// Two threads can both miss under the read lock; the second one simply
					// replaces the first one's empty dictionary, and that one is filled on its
					// own.
					using ( TimedReaderWriterLock.WriterLock(m_rwLock, "GateCmdReader.GetOutgoingCmd(2)"))
					{
						dicTargetTypes = new Dictionary<string, LoadableType>();
                        m_dicOutgoing[strProtocolID] = dicTargetTypes;
					}
				}

				// Null comes back when the protocol has no command with this name.
				cmdRet = m_GetType(dicTargetTypes, strProtocolID, frcmd.Command, true);

				if ( cmdRet != null )
				{
					iOutputCmdRet = cmdRet as OutgoingCmd;

					if ( iOutputCmdRet != null )
					{
						iOutputCmdRet.Init(connIncoming, frcmd, null, route, devTarget);
					}
					else 
					{
						// A store row that names a class outside the OutgoingCmd hierarchy is
						// treated as a configuration error rather than as "no command".
						throw new InvalidOperationException("Loadable type not derived from OutgoingCmd - [0}" + cmdRet);
					}
				}
			}

			return iOutputCmdRet;
		}

		/// <summary>
		/// Return the in incoming cmd executor.
		/// </summary>
		/// <param name="nmeaConn">The incoming connection.</param>
		/// <param name="frcmd">A frcmd object.</param>
		public IncomingCmd GetIncomingCmd(NmeaConnection nmeaConn, FRCMD frcmd)
		{
			GateCmd cmdRet = null;
			IncomingCmd iInputExecutorRet = null;

			if (frcmd != null)
			{
				// All incoming commands share the "WelmeRel" namespace, whatever the device
				// protocol.
				cmdRet = m_GetType(m_dicIncomingExeTypeInfo, "WelmeRel", frcmd.Command, false);
                
				if (cmdRet != null)
				{
					iInputExecutorRet = cmdRet as IncomingCmd;

                    if (iInputExecutorRet != null)
					{
						iInputExecutorRet.Init(nmeaConn, frcmd);
					}
					else 
					{
						throw new InvalidOperationException("Loadable type not derived from IncomingCmd - [0}" + cmdRet);
					}
				}
			}

			return iInputExecutorRet;
		}

		/// <summary>
		/// Return the in incoming cmd executor.
		/// </summary>
		/// <param name="nmeaConn">The incoming connection.</param>
		/// <param name="frret">A frret object.</param>
		public IncomingRet GetIncomingRet(NmeaConnection nmeaConn, FRRET frret)
		{
			GateCmd cmdRet = null;
			IncomingRet iInputExecutorRet = null;
			
			if ( frret != null )
			{
				// Returns are looked up in their own "WelmeRelRet" namespace and cache, so a
				// return can share a name with a command.
				cmdRet = m_GetType(m_dicIncomingRetTypeInfo, "WelmeRelRet", frret.Command, false);
				if ( cmdRet != null )
				{
					iInputExecutorRet = cmdRet as IncomingRet;
					if ( iInputExecutorRet != null )
					{
						iInputExecutorRet.Init(nmeaConn, frret);
					}
					else 
					{
						throw new InvalidOperationException("Loadable type not derived from IncomingRet - [0}" + cmdRet);
					}
				}
			}

			return iInputExecutorRet;
		}

		private GateCmd m_GetType(int iGateCmdID)
		{
			GateCmd cmdRet = null;
			LoadableType typeToLoad = new LoadableType();
			bool bFoundType = false;

			using (TimedReaderWriterLock.ReaderLock(m_rwLock, "GateCmdReader.m_GetType(1)"))
			{
				bFoundType = m_dicAllByID.TryGetValue(iGateCmdID, out typeToLoad);
			}

			// On a miss the writer lock is taken; the Count check under it makes sure only one
			// thread loads the full table, and a table already loaded is looked up again.
			if ( !bFoundType )
			{
                // The connection is ensured before the writer lock is taken, so waiting for the
                // database does not hold the lock.
                DAOFactory.EnsureConnection();

				using (TimedReaderWriterLock.WriterLock(m_rwLock, "GateCmdReader.m_GetType(2)"))
				{
					if ( m_dicAllByID.Count == 0 )
					{
						m_DAO.SetLoadAll();

						foreach ( LoadableType lt in LoadLoadableTypes )
						{
							m_dicAllByID[(int)lt.InstanceID] = lt;

							if ( iGateCmdID == (int)lt.InstanceID )
							{
								typeToLoad = lt;
								bFoundType = true;
							}
						}
					}
					else
					{
						bFoundType = m_dicAllByID.TryGetValue(iGateCmdID, out typeToLoad);
					}
				}
			}

			// A found type is instantiated through TypeManager; an ID missing from a non-empty
			// cache returns null and never causes a reload.
			if ( bFoundType )
			{
				cmdRet = TypeManager.Load(typeToLoad, true) as GateCmd;
			}

			return cmdRet;
		}

		/// <summary>
		/// Fills dicTypes from the store on first use only. A name missing after that returns null
		/// until the singleton is cleared.
		/// </summary>
		private GateCmd m_GetType(Dictionary<string, LoadableType> dicTypes, string strNamespace, string strName, bool bOutgoing)
		{
			if ( strName == null )
				return null;

			GateCmd cmdRet = null;
			LoadableType typeToLoad = new LoadableType();
			bool bFoundType = false;

			using (TimedReaderWriterLock.ReaderLock(m_rwLock, "GateCmdReader.m_GetType(1)"))
			{
				if ( dicTypes.ContainsKey(strName) )
				{
					typeToLoad = dicTypes[strName];
					bFoundType = true;
				}
			}

			// As in the ID overload, the Count is checked again under the writer lock, so only one
			// thread fills the dictionary and the others look the name up again.
			if ( !bFoundType )
			{
				using (TimedReaderWriterLock.WriterLock(m_rwLock, "GateCmdReader.m_GetType(2)"))
				{
					if ( dicTypes.Count == 0 )
					{
						m_DAO.SetParameters(bOutgoing, strNamespace);

						foreach ( LoadableType lt in LoadLoadableTypes )
						{
							string strInstanceName = lt.GetString("name");
							// Names are case-sensitive keys here, and a duplicate name keeps the last
							// row loaded.
							dicTypes[strInstanceName] = lt;

							if ( strInstanceName == strName )
							{
								typeToLoad = lt;
								bFoundType = true;
							}
						}
					}
					else
					{
						bFoundType = dicTypes.TryGetValue(strName, out typeToLoad);
					}
				}
			}

			if ( bFoundType )
			{
				cmdRet = TypeManager.Load(typeToLoad, true) as GateCmd;
			}
			
			return cmdRet;
		}

		#region Public Methods
		/// <summary>
		///  Return all instance of bOutgoing type.
		/// </summary>
		/// <returns>Return all instance of bOutgoing type.</returns>
		public IEnumerable<GateCmd> GetAll()
		{
			List<ILoadable> lstLoadables = null;

            DAOFactory.EnsureConnection();

			using (TimedReaderWriterLock.WriterLock(m_rwLock, "GateCmdReader.GetAll"))
			{
				m_DAO.SetLoadAll();
				// The results are copied to a list while the lock is held, because the DAO
				// parameters can change as soon as the lock is released.
				lstLoadables = new List<ILoadable>(this.LoadableInstances);
			}

			// Entries whose instance is not a GateCmd come out as null.
			foreach (ILoadable liGateCmd in lstLoadables)
			{
				yield return liGateCmd as GateCmd;
			}
		}

		/// <summary>
		/// Return all instance of outgoing or incoming commands.
		/// </summary>
		/// <param name="bOutgoing">If true, return outgoing. If false, return incoming.</param>
		/// <returns>Return all instance of outgoing or incoming commands.</returns>
		public IEnumerable<GateCmd> GetAll(bool bOutgoing)
		{
			List<ILoadable> lstLoadables = null;

			DAOFactory.EnsureConnection();

			using (TimedReaderWriterLock.WriterLock(m_rwLock, "GateCmdReader.GetAll(bool)"))
			{
				m_DAO.SetParameters(bOutgoing);
				lstLoadables = new List<ILoadable>(this.LoadableInstances);
			}

			foreach (ILoadable liGateCmd in lstLoadables)
			{
				yield return liGateCmd as GateCmd;
			}
		}
      
		/// <summary>
		/// Returns all upgoing/incomming command related to device definition.
		/// </summary>
		/// <param name="iDeviceDefID">The device definition column.</param>
		/// <param name="bOutgoing">If true, return upgoings. If false, return incomming.</param>
		/// <returns>Return commands related to device definition.</returns>
		public IEnumerable<GateCmd> GetByDeviceDefinition(int iDeviceDefID, bool bOutgoing)
		{
			List<ILoadable> lstLoadables = null;

			DAOFactory.EnsureConnection();

			using (TimedReaderWriterLock.WriterLock(m_rwLock, "GateCmdReader.GetByDeviceDefinition"))
			{
				m_DAO.SetParameters(bOutgoing, null, iDeviceDefID);
				lstLoadables = new List<ILoadable>(this.LoadableInstances);
			}

			foreach (ILoadable liGateCmd in lstLoadables)
			{
				yield return liGateCmd as GateCmd;
			}
		}

		/// <summary>
		/// Returns the first command related to device definition and name.
		/// </summary>
		/// <param name="iDeviceDefID">The device definition column.</param>
		/// <param name="strCommandName">The command name.</param>
		/// <returns>The command, or null if none is found.</returns>
		public GateCmd GetByDeviceDefinitionAndName(int iDeviceDefID, string strCommandName)
		{
			GateCmd cmdRet = null;

			DAOFactory.EnsureConnection();

			using (TimedReaderWriterLock.WriterLock(m_rwLock, "GateCmdReader.GetByDeviceDefinitionAndName"))
			{
				// Only the first row is taken; when several commands match, which one comes back
				// depends on the order the store returns them in.
				m_DAO.SetParameters(iDeviceDefID, strCommandName);

				foreach (ILoadable liGateCmd in LoadableInstances)
				{
					cmdRet = liGateCmd as GateCmd;
					break;
				}
			}

			return cmdRet;
		}

		/// <summary>
		/// Return commands by protocol ID.
		/// </summary>
		/// <param name="strProtocolID">The protocol identity</param>
		/// <param name="bOutgoing">If true, return outgoings. If false, return incomming.</param>
		/// <returns>Outgoing/Incomming commands.</returns>
		public IEnumerable<GateCmd> GetByProtocol(string strProtocolID, bool bOutgoing)
		{
			List<ILoadable> lstLoadables = null;

			DAOFactory.EnsureConnection();

			using (TimedReaderWriterLock.WriterLock(m_rwLock, "GateCmdReader.GetByDeviceDefinition"))
			{
				// 0 stands for no device definition filter in this query.
				m_DAO.SetParameters(bOutgoing, strProtocolID, 0);
				lstLoadables = new List<ILoadable>(this.LoadableInstances);
			}

			foreach (ILoadable liGateCmd in lstLoadables)
			{
				yield return liGateCmd as GateCmd;
			}
		}

		/// <summary>
		/// Returns a command by protocol id and name.
		/// </summary>
		/// <param name="strProtocolID">The protocol identity.</param>
		/// <param name="strCommandName">The command name.</param>
		/// <param name="bOutgoing">If True outgoing. If false incomming.</param>
		/// <returns>A command by protocol id and name.</returns>
		public GateCmd GetByProtocolAndName(string strProtocolID, string strCommandName, bool bOutgoing)
		{
			GateCmd cmdRet = null;
            foreach (GateCmd cmd in GetByProtocol(strProtocolID, bOutgoing))
			{
				// The match ignores case, unlike the cache lookups in m_GetType.
				if (string.Compare(cmd.Name, strCommandName, true) == 0)
				{
					cmdRet = cmd;
					break;
				}
			}

			return cmdRet;
		}

		/// <summary>
		/// Get a command by its specification ID.
		/// </summary>
		/// <param name="iCommandID">The command ID.</param>
		/// <returns>The GateCmd object.</returns>
		public GateCmd GetByCommandID(int iCommandID)
		{
			GateCmd cmdRet = null;

            DAOFactory.EnsureConnection();

			using (TimedReaderWriterLock.WriterLock(m_rwLock, "GateCmdReader.GetByCommandID"))
			{
				m_DAO.SetCommandID(iCommandID);

				// Every row is read and the last one is kept, so null comes back when nothing
				// matches.
				foreach (ILoadable liGateCmd in this.LoadableInstances)
				{
					cmdRet = liGateCmd as GateCmd;
				}
			}

			return cmdRet;
		}

		#endregion Public Methods

		#region ICache Members
		/// <summary>
		/// Dropping the singleton throws away every cache at once; neither method clears only part
		/// of it.
		/// </summary>
		public void Clear()
		{
			ClearSingleton();
		}

		public void Remove(string strKey)
		{
			// strKey is ignored, and any removal empties the whole cache.
			ClearSingleton();
		}
        #endregion
    }
}
