using Privitix.IocSetup;
using WelmeRel.Online.Net.Udp;
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Collections;
using System.Threading;
using System.Globalization;
using System.Net;
using System.Configuration;
using System.Net.Sockets;
using Privitix.Reflection;
using Privitix.Ioc;
using Privitix.Collections;
using Privitix.Configuration;
using Privitix.Functional.Linq;

using Privitix.DAO;
using Privitix.Threading;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Directory.Security;
using Privitix.Localization;
using Privitix.Message;
using Privitix.Install.DB.DAO;
using Privitix.Install.DB;


using WelmeRel.Online.DAO;
using WelmeRel.Online.License;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.DAO;
using WelmeRel.Online.Net.Sms;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Scripting;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Directory.Service;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.Event;
using WelmeRel.Online.Command;

using WelmeRel.Online.Message;
using WelmeRel.Online.Link;
using WelmeRel.Online.Geofence;
using WelmeRel.Tracks.v5;

using NLog;
using Jint;
using Jint.Expressions;
using WelmeRel.Online.Net.Http.Rpc;
namespace WelmeRel.Online
{
	/// <summary>
	/// The service that handles NMEA connection and devices communication
	/// </summary>
	public abstract class GateApplication : Privitix.ObjectEvent.IPublisher
	{

		private Logger _nlog = LogManager.GetCurrentClassLogger();
		private void GateApplication_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			_nlog.Fatal("Unhandled exception - {0}", e.ExceptionObject);
		}

		private System.Threading.Timer _licTimer = null;

		private bool _bIsStarted = false;

		private ArrayList _listGroupManagers = new ArrayList();

		private System.Threading.ReaderWriterLock _rwLockGroupManagers = new System.Threading.ReaderWriterLock();

		private ArrayList _listListeners = new ArrayList();
		private System.Threading.ReaderWriterLock _rwLockListeners = new System.Threading.ReaderWriterLock();

		private System.Collections.ArrayList _listPushListeners = new System.Collections.ArrayList();
		private System.Threading.ReaderWriterLock _rwLockPushListeners = new System.Threading.ReaderWriterLock();

		private System.Collections.ArrayList _listRpcListeners = new System.Collections.ArrayList();
		private System.Threading.ReaderWriterLock _rwLockRpcListeners = new System.Threading.ReaderWriterLock();

		private List<ServicePlugin> _listServicePlugins = new List<ServicePlugin>();
		private ReaderWriterLock _rwLockServicePlugins = new ReaderWriterLock();

		#region Service plugin

		/// <summary>
		/// Gets an array of <see cref="ServicePluginBag">ServicePluginBag<see>. 
		/// If you are planning to access the properties of this plugin directly,
		/// do it quickly and let go of the object as soon as possible. This object
		/// is not thread safe and would remain unsynchronized over time
		/// </summary>
		/// <returns>An array of available ServicePlugin</returns>
		public virtual ServicePluginBag[] GetServicePluginInformation()
		{
			return GetServicePluginInformation(null);
		}

		/// <summary>
		/// Gets an array of <see cref="ServicePluginBag">ServicePluginBag<see> filtered by the 'Type'. 
		/// If you are planning to access the properties of this plugin directly,
		/// do it quickly and let go of the object as soon as possible. This object
		/// is not thread safe and would remain unsynchronized over time
		/// </summary>
		/// <returns>An array of available ServicePlugin</returns>
		public virtual ServicePluginBag[] GetServicePluginInformation(Type typePlugin)
		{
			// A null typePlugin returns every plugin. Otherwise the plugin's type must equal
			// typePlugin exactly; subclasses do not match.
			ArrayList list = new ArrayList();
			using (TimedReaderWriterLock.ReaderLock(_rwLockServicePlugins, "GateApplication.GetServicePluginInformation"))
			{
				foreach (ServicePlugin plugin in _listServicePlugins)
				{
					if (typePlugin == null ||
						typePlugin.Equals(plugin.GetType()))
					{
						list.Add(plugin.ToBag());
					}
				}
			}
			// Returns an empty array, not null, when no plugin matches.
			return list.ToArray(typeof(ServicePluginBag)) as ServicePluginBag[];
		}

		/// <summary>
		/// Gets an instance of <see cref="ServicePlugin">ServicePlugin</see> with a certain ID.
		/// If you are planning to access the properties of this plugin directly,
		/// do it quickly and let go of the object as soon as possible. This object
		/// is not thread safe and would remain unsynchronized over time
		/// </summary>
		/// <param name="iID"></param
		/// <returns>A ServicePlugin instance for a certan ID or null if the ID is not found</returns>
		public virtual ServicePlugin GetServicePlugin(int iID)
		{
			ServicePlugin plugin = null;
			using (TimedReaderWriterLock.ReaderLock(_rwLockServicePlugins, "GateApplication.GetServicePlugin"))
			{
				foreach (ServicePlugin p in _listServicePlugins)
				{
					if (p.ID == iID)
					{
						plugin = p;
						break;
					}
				}
			}
			// Returns the first plugin with the matching ID, or null when none has it.
			return plugin;
		}


		/// <summary>
		/// Each plugin is started before it is added, so the list only ever holds plugins whose
		/// Start succeeded. A plugin that fails is logged and the remaining plugins are still
		/// loaded.
		/// </summary>
		private void _LoadAndStartServicePlugins()
		{
			ServicePluginReader loader = new ServicePluginReader();
			loader.LoadEnabled(true);
			using (TimedReaderWriterLock.WriterLock(_rwLockServicePlugins, "GateApplication._LoadAndStartServicePlugins"))
			{
				foreach (LoadableType loadableType in loader.LoadLoadableTypes)
				{
					try
					{
						ServicePlugin plugin = this._loadInstanceByLoadableType<ServicePlugin>(loadableType);
						plugin.Start();
						_listServicePlugins.Add(plugin);
						_nlog.Info("ServicePlugin {0} started", plugin);
					}
					catch (Exception ex)
					{
						_nlog.ErrorException("Error starting ServicePlugin", ex);
					}
				}
			}
		}

		private void _UnloadAndStopServicePlugins()
		{
			using (TimedReaderWriterLock.WriterLock(_rwLockServicePlugins, "GateApplication._UnloadAndStopServicePlugins"))
			{
				foreach (ServicePlugin plugin in _listServicePlugins)
				{
					try
					{
						plugin.Stop();
						_nlog.Info("ServicePlugin {0} stopped", plugin);
					}
					catch(BlockException) { /* the stop was cancelled; don't log it */}
					catch (Exception ex)
					{
						_nlog.ErrorException("Error stopping ServicePlugin", ex);
					}
				}
				// Plugins are released to the factory before the list is cleared.
				_releaseLoadables(_listServicePlugins.ToArray());
				_listServicePlugins.Clear();
			}
		}

		#endregion

		#region Listeners


		/// <summary>
		/// Gets an array of available listeners. 
		/// If you are planning to access the properties of these listeners directly,
		/// do it quickly and let go of the object as soon as possible. This object
		/// is not thread safe and would remain unsynchronized over time
		/// </summary>
		/// <returns>An array of available NmeaListener</returns>
		public virtual NmeaListenerBag[] GetListenerInformation()
		{
			ListenerReader loader = new ListenerReader();

			ArrayList listListenerInfo = new ArrayList();
			using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.GetListenerInformation"))
			{
				for (int i = 0; i < _listListeners.Count; ++i)
				{
					NmeaListener listener = (NmeaListener)_listListeners[i];
					NmeaListenerBag listenerBag = listener.NmeaListenerBag;
					listListenerInfo.Add(listenerBag);
				}

				loader.LoadEnabled(false);

				// Adds a bag for each listener stored in the database that is not running. Those
				// bags report Enabled as false and 0 for the field that follows the port.
				foreach (LoadableType loadableType in loader.LoadLoadableTypes)
				{
					if (_listListeners.Contains(loadableType.InstanceID))
					{
						continue;
					}

					string address = null;
					address = loadableType.GetString("server_address");


					NmeaListenerBag listenerBag = new NmeaListenerBag(loadableType.InstanceID, false, address,
						loadableType.GetInteger("server_port"), 0, loadableType.GetString("type_description"));
					listListenerInfo.Add(listenerBag);
				}
			}

			return (NmeaListenerBag[])listListenerInfo.ToArray(typeof(NmeaListenerBag));
		}

		/// <summary>
		/// Gets a NmeaListener instance for a certain type (full name inc namespace)
		/// If you are planning to access the properties of this listener directly,
		/// do it quickly and let go of the object as soon as possible. This object
		/// is not thread safe and would remain unsynchronized over time
		/// </summary>
		/// <param name="strType"></param>
		/// <returns>A NmeaListener instance for a listener type or null if none was found</returns>
		public NmeaListener GetListener(string strType)
		{
			NmeaListener selected = null;
			using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.GetListener"))
			{
				foreach (NmeaListener listener in _listListeners)
				{
					// The comparison uses the full type name and ignores case.
					if (String.Compare(listener.GetType().ToString(), strType, true, CultureInfo.InvariantCulture) == 0)
					{
						// Valid listener
						selected = listener;
						break;
					}
				}
			}
			return selected;
		}

		/// <summary>
		/// Gets a NmeaListener instance for a certain type (full name inc namespace)
		/// If you are planning to access the properties of this listener directly,
		/// do it quickly and let go of the object as soon as possible. This object
		/// is not thread safe and would remain unsynchronized over time
		/// </summary>
		/// <param name="strProtocol"></param>
		/// <param name="strTransport"></param>
		/// <returns>A NmeaListener instance for a listener or null if none was found</returns>
		public NmeaListener GetListener(string strProtocol, string strTransport)
		{
			NmeaListener selected = null;
			using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.GetListener"))
			{
				foreach (NmeaListener listener in _listListeners)
				{
					if (String.Compare(listener.ProtocolID, strProtocol, true, CultureInfo.InvariantCulture) == 0 &&
						String.Compare(listener.Transport, strTransport, true, CultureInfo.InstalledUICulture) == 0)
					{
						// Valid listener
						selected = listener;
						break;
					}
				}
			}
			return selected;
		}

		/// <summary>
		/// Changes an listener configuration. The listener must be disabled already.
		/// </summary>
		/// <param name="listenerBag">The updated listener bag on which to perform the update.</param>
		public virtual void UpdateListener(NmeaListenerBag listenerBag)
		{
			// A listener that is currently running is refused; it has to be unregistered first.
			using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.UpdateListener"))
			{
				if (_listListeners.Contains(listenerBag.ListenerID))
				{
					throw new InvalidOperationException("Cannot update enabled listener. Please disabled listener first");
				}
			}

			ListenerReader loader = new ListenerReader();
			LoadableType? loadableType = loader.GetLoadableType(listenerBag.ListenerID);

			if (loadableType.HasValue)
			{
				// A temporary instance is loaded just to write the new configuration, and it is
				// always released afterwards.
				NmeaListener listener = _loadNmeaListener(loadableType.Value);
				try
				{
					listener.NmeaListenerBag = listenerBag;
					listener.Update();
				}
				finally
				{
					_releaseNmeaListener(listener);
				}
			}
			else
			{
				throw new NotFoundException("Listener not found in database. Loadable type probably not installed.");
			}
		}

		/// <summary>
		/// Enable and turn on a stored but disabled listener. The listener will not be modified except the
		/// value 'enabled' in the database will be set to true
		/// </summary>
		/// <param name="iListenerID">The id of the disabled listener to turn on</param>
		/// <returns>True if the listener was successfully switched on</returns>
		public virtual bool RegisterListener(int iListenerID)
		{
			// Returns true when the listener was already running or was started now. Every failure
			// is reported by throwing, never by returning false.
			bool bRegistered = true;
			bool bOnline = false;
			using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.RegisterListener(int)"))
			{
				if (_listListeners.Contains(iListenerID))
				{
					bOnline = true;
				}
			}

			if (!bOnline)
			{
				ListenerReader loader = new ListenerReader();
				LoadableType? loadableType = loader.GetLoadableType(iListenerID);

				if (loadableType.HasValue)
				{
					NmeaListener nmeaListener = null;
					try
					{
						nmeaListener = _loadNmeaListener(loadableType.Value);
					}
					catch (Exception ex)
					{
						_nlog.ErrorException(string.Format("Could not load listener with ID {0}.", iListenerID), ex);
						throw new CouldNotStartException("Listener could not be started.");
					}

					// The enabled flag is saved to the database only after the listener has
					// started.
					if (RegisterListener(nmeaListener))
					{
						nmeaListener.Enabled = true;
						nmeaListener.Update();
					}
					else
					{
						throw new CouldNotStartException("Listener could not be started");
					}
				}
				else
				{
					throw new NotFoundException("Listener not found in database");
				}
			}

			return bRegistered;
		}

		/// <summary>
		/// Registers a new NmeaListener instance which accepts conncetions
		/// This can only be called before Start has been called
		/// If the GateApplication is already stared, use the method RegisterListener instead
		/// </summary>
		/// <param name="listener">The instance of NmeaListener to hook up</param>
		/// <returns>True if the listener was succesfully registered</returns>
		public virtual bool RegisterListener(NmeaListener listener)
		{
			// Returns true without starting the listener when the service is not yet started; it
			// is only added to the list at that point. When the service is started, the listener
			// is added only if it started successfully.
			bool bRegistered = true;
			try
			{
				using (Privitix.Threading.TimedReaderWriterLock.WriterLock(_rwLockListeners, "GateApplication.RegisterListener(NmeaListener)"))
				{
					// Start it
					if (IsStarted)
					{
						bRegistered = _StartListener(listener);
					}

					// Make sure it wasn't disabled in the database before added to the list
					if (bRegistered)
					{
						_listListeners.Add(listener);

						// Message listeners are also registered with the provider manager.
						// _RemoveListener removes them again.
						if (listener is MessageListener)
						{
							_providerManager.AddMessageListener((MessageListener)listener);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged and reported as false, never thrown to the caller.
				_nlog.ErrorException(string.Format("Failed to start listener {0}", listener), e);
				bRegistered = false;
			}

			return bRegistered;
		}

		/// <summary>
		/// Unregisters the specified listener, but will not disable it in the database.
		/// Disconnect all connected connections on that listener must be disconnected
		/// </summary>
		/// <param name="iListenerID"></param>
		/// <returns>True if the listener could be stopped</returns>
		public virtual bool UnregisterListener(int iListenerID)
		{
			NmeaListener nmeaListener = null;
			bool bUnregistered = false;
			using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.UnregisterListener(int)"))
			{
				if (_listListeners.Contains(iListenerID))
				{
					int index = _listListeners.IndexOf(iListenerID);
					nmeaListener = (NmeaListener)_listListeners[index];

					// The WelmeRel listeners on tcp and direct transport are refused here, and the
					// exception is thrown before anything is stopped.
					if (nmeaListener.ProtocolID == "WelmeRel" &&
											(nmeaListener.Transport == "tcp" ||
											nmeaListener.Transport == "direct"))
					{
						throw new InvalidOperationException("WelmeRel TCP/IP and Direct listeners must not be stopped. It must always run.");
					}
					UnregisterListener(nmeaListener);

					string strProtocol = nmeaListener.ProtocolID;


					// The protocol record is deleted only when no remaining listener uses the same
					// protocol. An error during the deletion is logged and the unregister still
					// counts as done.
					bool bOtherExist = false;
					foreach (NmeaListener listener in _listListeners)
					{
						if (strProtocol == listener.ProtocolID)
						{
							bOtherExist = true;
							break;
						}
					}

					if (!bOtherExist)
					{
						try
						{
							ProtocolDAOSQL DAO = GateDAOFactory.GetDAOFactory().GetProtocolDAO() as ProtocolDAOSQL;
							DAO.LoadByID(strProtocol);
							DAO.Remove();
							DAO.Update();
						}
						catch (Exception e)
						{
							_nlog.ErrorException("Error when removing protocol", e);
						}
					}
				}
				else
				{
					_nlog.Info("Tried to unregister non-existing listener. ID {0}", iListenerID);
				}
			}

			// Disable it if we now unregistered this listner
			// Do it outside the lock, now that we released the listener from enything it held
			if (nmeaListener != null)
			{
				nmeaListener.Enabled = false;
				nmeaListener.Update();
				bUnregistered = true;
			}

			return bUnregistered;
		}

		public virtual void UnregisterListener(NmeaListener listener)
		{
			/*
			 * First, get out of the listener. That way we are certain that no incoming requests
			 * will be dispatched to this service while it is being disabled.
			 * Each listener must ensure that it will wait until all listening connections
			 * has been diconnected and closed, before completing the Stop() 
			 * Then release it to be certain that no resources are used up
			 */
			try
			{
				using (Privitix.Threading.TimedReaderWriterLock.WriterLock(_rwLockListeners, "GateApplication.UnregisterListener(NmeaListener)"))
				{
					_StopListener(listener);
					_RemoveListener(listener);
				}
			}
			catch (Exception e)
			{
				_nlog.ErrorException(e.GetType().ToString(), e);
			}
		}

		/// <summary>
		/// Sets up events. Starts listener
		/// </summary>
		/// <param name="listener"></param>
		/// <returns>True if the listener was successfully started</returns>
		private bool _StartListener(NmeaListener listener)
		{
			// A null listener counts as not started.
			if (listener == null)
				return false;

			bool bStarted = false;
			try
			{
				// The handlers are attached before Start so that no connection event raised during
				// Start is missed. _StopListener removes them again.
				listener.NewConnection += new NmeaListener.NewConnectionHandle(_listener_NewConnection);
				listener.NewAuthenticatedConnection += new NmeaListener.NewAuthenticatedConnectionHandle(_nmeaListener_NewAuthenticatedConnection);
				listener.Disconnected += new NmeaListener.DisconnectedHandle(listener_Disconnected);

				listener.Start();

				bStarted = true;

			}
			catch (Exception e)
			{
				_nlog.ErrorException(string.Format("Listener: {0}", listener), e);
			}

			// A listener whose start failed is stopped, which also removes the three handlers
			// attached above.
			if (!bStarted)
			{
				_StopListener(listener);
			}

			return bStarted;
		}

		/// <summary>
		/// Tears down events
		/// </summary>
		/// <param name="listener"></param>
		private void _StopListener(NmeaListener listener)
		{
			// Exceptions from Stop are logged and not rethrown. If Stop throws, the handlers are
			// not removed, but the caller still goes on to release the listener.
			if (listener == null)
				return;
			try
			{

				listener.Stop();

				listener.NewAuthenticatedConnection -= new NmeaListener.NewAuthenticatedConnectionHandle(_nmeaListener_NewAuthenticatedConnection);
				listener.NewConnection -= new NmeaListener.NewConnectionHandle(_listener_NewConnection);
				listener.Disconnected -= new NmeaListener.DisconnectedHandle(listener_Disconnected);
			}
			catch (Exception e)
			{
				// If some exception happens, we just log it, but dont handle it in any way
				// We still want to release the resources
				_nlog.ErrorException(string.Format("Error when stopping listener {0}", listener), e);
			}
		}

		private void _RemoveListener(NmeaListener listener)
		{
			// The listener is removed from the list before it is released. RemoveMessageListener
			// receives null when the listener is not a MessageListener.
			_listListeners.Remove(listener);

			_providerManager.RemoveMessageListener(listener as MessageListener);

			_releaseNmeaListener(listener);
		}

		/// <summary>
		/// For each listener loaded, start it
		/// Each failed to start listener will be removed from the collection
		/// </summary>
		private void _StartEnabledListeners()
		{
			// Starts the listeners under the reader lock. A listener that fails to start is
			// removed and released under an upgraded writer lock.
			using (TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication._StartEnabledListeners"))
			{
				int i = 0;
				// The index advances only on success, because removing an element shifts the next
				// listener into the current slot. Example: a list of [A, B, C] where B fails
				// becomes [A, C], and C is then checked at index 1.
				while (i < _listListeners.Count)
				{
					NmeaListener listener = (NmeaListener)_listListeners[i];

					// _StartListener already stops a listener whose start failed and detaches its
					// events, so the listener only needs removing and releasing here.
					if (!_StartListener(listener))
					{
						using (TimedReaderWriterLock.UpgradeToWriterLock(_rwLockListeners, "GateApplication._StartEnabledListeners"))
						{
							_listListeners.Remove(listener);
							_releaseNmeaListener(listener);
						}
					}
					else
					{
						++i;
					}
				}
			}
		}

		#endregion

		#region Common Push Listener methods

		public List<Net.Http.Push.HttpPushListener> GetPushListeners()
		{
			List<Net.Http.Push.HttpPushListener> listenerList = new List<Net.Http.Push.HttpPushListener>();
			using (TimedReaderWriterLock.ReaderLock(_rwLockPushListeners, "GateApplication.GetPushListeners"))
			{
				foreach (Net.Http.Push.HttpPushListener listener in _listPushListeners)
				{
					listenerList.Add(listener);
				}
			}
			return listenerList;
		}


		private void _StartPushListeners()
		{
			using (TimedReaderWriterLock.WriterLock(_rwLockPushListeners, "GateApplication._StartPushListeners"))
			{
				// Only load once
				if (_listPushListeners.Count == 0)
				{
					TypeCollection pushListenerCollection = new TypeCollection();
					pushListenerCollection.LoadByBaseType(typeof(Net.Http.Push.HttpPushListener));

					foreach (LoadableType loadableType in pushListenerCollection)
					{
						try
						{
							// Note: This one gets loaded AND started
							var pushListener = this._loadInstanceByLoadableType<Net.Http.Push.HttpPushListener>(loadableType);
							// A type that does not resolve to an HttpPushListener gives null and
							// is skipped.
							if (pushListener != null)
								_listPushListeners.Add(pushListener);
						}
						catch (Exception e)
						{
							_nlog.ErrorException("Fail to load HttpPushListener: " + loadableType, e);
							continue;
						}
					}
				}

				foreach (Net.Http.Push.HttpPushListener pushListener in _listPushListeners)
				{
					try
					{
						pushListener.Start();
					}
					catch (Exception e)
					{
						_nlog.ErrorException("Faile to start HttpPushListener: " + pushListener, e);
					}
				}

				// Message publishers are started together with the push listeners. Their
				// exceptions are ignored.
				foreach (Net.Http.Push.MessagePublisher message in Net.Http.Push.MessagePublisherRepository.GetAll())
				{
					try
					{
						message.Start();
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Every failure during shutdown is ignored, so stopping the push listeners never throws.
		/// </summary>
		private void _StopPushListeners()
		{
			try
			{
				using (TimedReaderWriterLock.WriterLock(_rwLockPushListeners, "GateApplication._StopPushListeners"))
				{
					if (_listPushListeners != null)
					{
						foreach (Net.Http.Push.HttpPushListener pushListener in _listPushListeners)
						{
							try
							{
								pushListener.Stop();
							}
							catch { }
						}
					}

					foreach (Net.Http.Push.MessagePublisher message in Net.Http.Push.MessagePublisherRepository.GetAll())
					{
						try { message.Stop(); }
						catch { }
					}

				}
			}
			catch { }
		}


		#endregion
	
	
		#region Common Rpc Listeners methods

		public List<Net.Http.Rpc.HttpRpcListener> GetRpcListeners()
		{
			List<Net.Http.Rpc.HttpRpcListener> listenerList = new List<Net.Http.Rpc.HttpRpcListener>();
			using (TimedReaderWriterLock.ReaderLock(_rwLockRpcListeners, "GateApplication.GetRpcListeners"))
			{
				foreach (HttpRpcListener listener in _listRpcListeners)
				{
					listenerList.Add(listener);
				}
			}
			return listenerList;
		}


		private void _StartRpcListeners()
		{
			using (TimedReaderWriterLock.WriterLock(_rwLockRpcListeners, "GateApplication._StartRpcListener"))
			{
				// Only load once
				if (_listRpcListeners.Count == 0)
				{
					try
					{
						HttpRpcListener listener = _loadableFactory.Create(new ComponentNameWrapper<HttpRpcListener>()) as HttpRpcListener;
						// Create may return a component of another type; a null result is turned
						// into a LoadException, which is logged here.
						if (listener == null)
							throw new LoadException("The resolved component is not a " + typeof(HttpRpcListener));

						_listRpcListeners.Add(listener);

						listener.Start();
					}
					catch (Exception e)
					{
						_nlog.ErrorException("Fail to load RpcListener", e);
					}
				}
			}
		}

		private void _StopRpcListeners()
		{
			using (TimedReaderWriterLock.WriterLock(_rwLockRpcListeners, "GateApplication._StopRpcListeners"))
			{
                foreach (HttpRpcListener listener in _listRpcListeners)
                {
                    try
                    {
                        listener.Stop();
                    }
                    catch (Exception e)
                    {
                        _nlog.ErrorException(string.Format(
                            "Could not stop the following RpcListener: {0}.", listener), e);
                    }
                }
                // Listeners are released to the factory, and the list is replaced so that the next
                // start creates a new one.
                _releaseLoadables(_listRpcListeners.OfType<ILoadable>());
                _listRpcListeners = new ArrayList();
			}
		}

		#endregion


		#region Delete not used protocols

		private void _DeleteUnusedProtocols()
		{
			List<string> listProtocols = new List<string>();

			// Builds the distinct protocol IDs of the loaded listeners; the DAO deletes disabled
			// protocols using this list.
			using (TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication._RemoveUnusedProtocols()"))
			{
				foreach (NmeaListener listener in _listListeners)
				{
					if (listProtocols.IndexOf(listener.ProtocolID) == -1)
					{
						listProtocols.Add(listener.ProtocolID);
					}
				}
			}

			ProtocolDAOSQL DAO = GateDAOFactory.GetDAOFactory().GetProtocolDAO() as ProtocolDAOSQL;
			DAO.DeleteDisabledProtocols(listProtocols);
		}

		#endregion


		#region GroupManager handling

		/// <summary>
		/// Call this method to register a group.
		/// This group will be available when the service starts.
		/// </summary>
		/// <param name="groupManager"></param>
		public virtual void RegisterGroupManager(GateGroupManager groupManager)
		{
			using (TimedReaderWriterLock.WriterLock(_rwLockGroupManagers, "GateApplication.RegisterGroupManager"))
			{
				// Group managers can only be added before the service has started. Example:
				// _StartLegacyRouter calls this while _bIsStarted is still false.
				if (_bIsStarted)
				{
					throw new InvalidOperationException("Cannot call RegisterGroupManager after Start() is called");
				}

				_listGroupManagers.Add(groupManager);
			}
		}

		#endregion

		#region Manager handling

		private ProviderManager _providerManager = new ProviderManager();

		public ProviderManager ProviderManager
		{
			get { return _providerManager; }
		}

		#endregion

		#region Incomming connections

		/// <summary>
		/// Gets an outgoing conncetion suitable for connecting to a certain device
		/// </summary>
		/// <param name="devTarget"></param>
		/// <returns></returns>
		public virtual NmeaConnection GetOutgoingConnection(Device devTarget, string strTransport, Privitix.Directory.User userSender)
		{
			// Requires a started service and a device with a ProtocolID; otherwise it throws.
			if (!_bIsStarted)
			{
				throw new InvalidOperationException("Application must be started.");
			}
			if (devTarget.ProtocolID == null)
			{
				throw new ArgumentException("ProtocolID not set for device");
			}

			NmeaConnection connection = null;
			NmeaListener listener = _FindListener(devTarget.ProtocolID, strTransport);
			if (listener != null)
			{
				connection = listener.GetOutgoingConnection(devTarget, userSender);
				// A pooled connection is NOT an outgoing connection
				// + It will be reserved until it is returned
				// + Will not appear in a later call of GetNmeaConnectio
				// + Should never be used (only returned to the pool)
				// + may be reused by the pool, cannot be trusted that they are always active
				//NOTE: The order of the if statements is important due to a cross refernece
				// between the TCP connection anbd connectiun peer pool.
				// If the connection poo is created before the instanceof test
				// there will be a dead loootp at startup
				TcpConnection tcpConnection = connection as TcpConnection;
				// A pooled TCP connection is reported as null, so callers never receive a pooled
				// connection.
				if (tcpConnection != null && tcpConnection.IsPooled)
				{
					connection = null;
				}

			}

			// Returns null when no listener matches the protocol and transport.
			return connection;
		}

		/// <summary>
		/// Gets all incoming connections.
		/// Use with care as it locks all connections until it returns.
		/// Only for administrative purposes
		/// </summary>
		/// <returns></returns>
		public virtual NmeaConnection[] GetIncomingConnections()
		{
			List<NmeaConnection> list = new List<NmeaConnection>();

			using (TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.GetIncomingConnections"))
			{
				for (int i = 0; i < _listListeners.Count; ++i)
				{
					NmeaListener listener = (NmeaListener)_listListeners[i];
					list.AddRange(listener.GetConnections());
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Gets all incoming connections for a certian device.
		/// Only for administrative purposes
		/// </summary>
		/// <returns></returns>
		public virtual NmeaConnection[] GetIncomingConnections(Device devTarget)
		{
			ArrayList list = new ArrayList();
			using (TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.GetIncomingConnections"))
			{
				for (int i = 0; i < _listListeners.Count; ++i)
				{
					NmeaListener listener = (NmeaListener)_listListeners[i];
					foreach (NmeaConnection conn in listener.GetConnections(devTarget))
					{
						list.Add(conn);
					}
				}
			}
			return (NmeaConnection[])list.ToArray(typeof(NmeaConnection));
		}

		/// <summary>
		/// Gets the amount of connections we have authenticated
		/// not including pooled and incoming connections
		/// </summary>
		public int AuthenticatedConnectionCount
		{
			get
			{
				// Sums the authenticated connections over all listeners that are currently loaded.
				int count = 0;
				using (TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.UnregisterListener(int)"))
				{
					foreach (NmeaListener listener in _listListeners)
					{
						count += listener.AuthenticatedConnectionCount;
					}
				}
				return count;
			}
		}

		#endregion

		#region GetListenerPort
		/// <summary>
		/// Gets the port of a listener for a certain protocol and transport
		/// </summary>
		/// <param name="strProtocolID"></param>
		/// <param name="strTransport"></param>
		/// <returns>The port number or 0 if no listener was found</returns>
		public virtual int GetListenerPort(string strProtocolID, string strTransport)
		{
			NmeaListener listener = _FindListener(strProtocolID, strTransport);
			// Returns 0 when no listener matches.
			return listener != null ? listener.ServerPort : 0;
		}

		private NmeaListener _FindListener(string strProtocolID, string strTransport)
		{
			NmeaListener foundListener = null;
			using (TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication._FindListener"))
			{
				for (int i = 0; i < _listListeners.Count; ++i)
				{
					NmeaListener listener = (NmeaListener)_listListeners[i];
					// Both the transport and the protocol must match, ignoring case with the
					// invariant culture; the first listener that matches is returned.
					if (String.Compare(listener.Transport, strTransport, StringComparison.InvariantCultureIgnoreCase) == 0 &&
							String.Compare(listener.ProtocolID, strProtocolID, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						foundListener = listener;
						break;
					}
				}
			}
			return foundListener;
		}
		#endregion


		#region Scheduling

		private Privitix.Scheduling.SchedulerManager _schedulerManager = new Privitix.Scheduling.SchedulerManager();


		/// <summary>
		/// The manager of all schedulers running in the system
		/// </summary>
		/// <returns></returns>
		public Privitix.Scheduling.SchedulerManager GetSchedulerManager()
		{
			return _schedulerManager;
		}

		#endregion

		#region Start





		/// <summary>
		/// True if the service is started
		/// </summary>
		public bool IsStarted
		{
			get { return _bIsStarted; }
		}

		private AutoResetEvent _evCancelTryStart = new AutoResetEvent(false);

		private ManualResetEvent _evStartBlockingTimeout = new ManualResetEvent(false);

		/// <summary>
		/// Runs on a thread-pool thread queued by Start. It holds the lock on this instance for the
		/// whole wait-and-start sequence, so a second Start or a Stop blocks until startup has
		/// either finished or been cancelled.
		/// </summary>
		private void _BackGroundStartup(object o)
		{
			try
			{
				using (TimedLock lockMe = TimedLock.Lock(this))
				{
					bool bCancel = false;
					// The flag is set to true before the loop, so the loop is entered at least
					// once even if a previous run left it false.
					_bWaitingDbToGetOnline = true;
					while (_bWaitingDbToGetOnline)
					{
						if (DAOFactory.DatabaseOnline)
						{
							_bWaitingDbToGetOnline = false;
						}
						else
						{
							// Polls the database every _iTryToRestartInterval milliseconds (10000
							// by default, so every 10 seconds). A signal on _evCancelTryStart ends
							// the wait early and abandons the startup attempt.
							if (_evCancelTryStart.WaitOne(_iTryToRestartInterval, false))
							{
								_nlog.Info("Startup attempt canceled");
								bCancel = true;
								_bWaitingDbToGetOnline = false;
							}
						}
					}

					// Startup only runs when the database came online; a cancelled wait falls
					// through to the else branch with nothing started.
					if (!bCancel && !_bWaitingDbToGetOnline)
					{
						_nlog.Info("Database is online. Attempting to start application.");
						try
						{
							// The startup work runs inside its own round trip from the Startup
							// pool. The finally block always ends that round trip and the session
							// round trip, even when _StartService throws.
							DAOFactory.StartRoundTrip(DAOFactory.PoolID.Startup);
							// The block stays enabled for the whole of _StartService and is lifted
							// in the finally block.
							DAOFactory.BlockEnabled = true;
							DAOFactory.BlockRoundTrip = false;
							// Subscribing before startup lets _PostBlockStartup react when the
							// block is disabled. _PostBlockStartup removes itself from the event,
							// so it runs at most once for each startup.
							DAOFactory.OnBlockDisabled += new DAOFactory.BlockEnabledHandler(_PostBlockStartup);
							_StartService();
							_bWaitingDbToGetOnline = false;
						}
						finally
						{
							DAOFactory.BlockEnabled = false;
							DAOFactory.EndRoundTrip("WelmeRel Service StartUp completed");
							Privitix.Directory.Session.EndSessionRoundTrip();
						}
					}
					else
					{
						_nlog.Info("Database not online");
					}
					_bWaitingDbToGetOnline = false;
					// Releases Start (when it blocks with a timeout) and Stop (which waits on this
					// event). The event is set only on this path, after the startup attempt has
					// finished or been cancelled.
					_evStartBlockingTimeout.Set();
				}

			}
			catch (Exception e)
			{
				_nlog.FatalException("Could not start WelmeRel Service", e);
				// Rethrowing lets the exception leave a thread-pool callback. The process-level
				// UnhandledException handler registered in Start logs it as fatal.
				throw;
			}


		}

		/// <summary>
		/// Resets every static cache and singleton the server relies on. It is called at the start
		/// of _StartService and at the end of Stop, so a restart in the same process begins from
		/// empty caches.
		/// </summary>
		public static void ClearAllCaches()
		{
			Session.ClearCache();
			BOBase.ClearRegisteredTypes();
			SettingsManager.ResetAllCaches();
			AdminRights.ClearCache();
			GroupRights.ClearCache();
			LocaleFactory.ClearResourceCaches();
			MessageNamespace.ClearCache();
			MessageFieldReader.ClearCache();
			GateCmdReader.ClearSingleton();
			CmdQueueManager.ClearSingleton();
			CmdQueue.ClearCache();
			Directory.ApplicationDefinitionFactory.ClearSingleton();
			RuleReader.ClearCache();
			GatePostProcessorReader.ClearSingleton();
			GeofenceCache.ClearSingleton();
			CompiledScriptCache.ClearSingleton();
			SystemDevice.Reset();
			SystemUser.Reset();
			Device.ClearMapperCache();
			Device.ClearDefaultDeviceCache();
			Privitix.Directory.AuthenticationManager.Clear();
			Privitix.Directory.Security.RoleTagStore.GetInstance().Clear(false);
			Privitix.Directory.UserTagStore.GetInstance().Clear(false);
			Privitix.Reflection.Extender.ClearCache();
			Privitix.ObjectEvent.ObjectEventSubscriptionStore.GetInstance().Clear(false);
			Privitix.DAO.QueryCache.GetInstance().Clear();
			Privitix.Geo.Geocoding.GeocoderPool.ClearSingleton();
			DataSetPool.Clear();
			SharedBatch.Clear();
			Tracks.TrackRecorder.ClearCache();
			CustomFields.CustomFieldValueCache.ClearSingleton();
			OpenUIEventsStore.ClearSingleton();
			UserDataStore.GetInstance().CleanStore();
			UsersInAppStore.Clear();
			LocaleFactory.ClearCache();
		}
		#endregion


		#region Service info

		private static bool _bIsService = false;
		/// <summary>
		/// Tells if the current process is running as a service
		/// or if it is running as an IIS worker
		/// </summary>
		public static bool IsService
		{
			get { return _bIsService; }
		}
		#endregion


		/// <summary>
		/// Value in seconds; Start multiplies it by 1000. Zero (the default) makes Start return at
		/// once.
		/// </summary>
		static int s_iStartBlockingTimeout = 0;

		/// <summary>
		/// Specify that the service must not return from Start() until this process has
		/// x seconds. Specify -1 to wait forever.
		/// </summary>
		/// <param name="iStartBlockingTimeout"></param>
		public static void SetStartBlockingTimeout(int iStartBlockingTimeout)
		{
			s_iStartBlockingTimeout = iStartBlockingTimeout;
		}

		/// <summary>
		/// Read and written only by _BackGroundStartup, which runs under the instance lock.
		/// </summary>
		private bool _bWaitingDbToGetOnline = true;
		/// <summary>
		/// Milliseconds between database-online checks while waiting for startup.
		/// </summary>
		private int _iTryToRestartInterval = 10000;
		/// <summary>
		/// Set by Start and never cleared. Stop uses it to decide whether it must wait for the
		/// background startup to finish.
		/// </summary>
		private bool _bStartCalled = false;

        /// <summary>
        /// Provides with an opportunity to bootstrap a constructed IoC container.
        /// </summary>
        /// <returns></returns>
        protected virtual IIocContainer BootstrapIocContainer()
        {
            try
            {
                return CastleIocContainerSetup.BootstrapContainer();
            }
            catch (Exception ex)
            {
                _nlog.ErrorException("Error while bootstrapping the IoC container.", ex);
                throw;
            }
        }

        protected virtual void _disposeIocContainer(IIocContainer container)
        {
            try
            {
                CastleIocContainerSetup.DisposeContainer(container);
            }
            catch (Exception ex)
            {
                _nlog.ErrorException("Error while disposing the IoC container.", ex);
                throw;
            }
        }

        private IIocContainer _container;
        private ILoadableFactory _loadableFactory;


		/// <summary>
		/// Starts the service. This will load the DB schema files and 
		/// start all listener.
		/// </summary>
		public virtual void Start()
		{
			// Marks the process as running as a service, both for IsService and for DAOFactory,
			// before any startup work begins.
			_bIsService = true;
			DAOFactory.IsService = true;
			// The HTTP encoder that HttpUtility (URL and HTML encoding of providers and scripts) uses, set outright: on
			// Mono the default one reads the web configuration, which replaces this process's configuration system.
			System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();

			_bStartCalled = true;
			// Reset so that a Stop issued after this call waits for this startup attempt, not an
			// earlier one.
			_evStartBlockingTimeout.Reset();
			_evCancelTryStart.Reset();
			try
			{
				// Registered on every call to Start, so calling Start twice adds the handler
				// twice.
				System.Threading.Thread.GetDomain().UnhandledException += new UnhandledExceptionEventHandler(this.GateApplication_UnhandledException);
				using (TimedLock lockMe = TimedLock.Lock(this))
				{
					// When already started, the container is not rebuilt and the event is set at
					// once, so the blocking wait below returns immediately.
					if (!_bIsStarted)
					{
						_nlog.Info("Trying to startup WelmeRel Server {0} ...", ServerConfiguration.ProductVersionStr);
						// The container and the loadable factory must exist before the background
						// startup runs, because every listener, plugin and RPC listener is created
						// through _loadableFactory.
						_container = this.BootstrapIocContainer();
						_loadableFactory = _container.Resolve<ILoadableFactory>();
                        ThreadPool.QueueUserWorkItem(new WaitCallback(_BackGroundStartup));
					}
					else
					{
						_evStartBlockingTimeout.Set();
					}
				}
			}
			catch (Exception ex)
			{
				_nlog.ErrorException("Unhandled error during startup", ex);
				throw;
			}

			// Only a positive timeout blocks; zero or a negative value returns without waiting.
			// Example: a value of 30 waits at most 30000 ms, and the wait ends early once startup
			// signals the event.
			if (s_iStartBlockingTimeout > 0)
			{
				_evStartBlockingTimeout.WaitOne(s_iStartBlockingTimeout * 1000, false);
			}

		}

		/// <summary>
		/// Initialised with an empty delegate, so the event is never null and can be raised without
		/// a null check.
		/// </summary>
		public event EventHandler ApplicationStopped = delegate { };
		public event EventHandler ApplicationStarted = delegate { };

		/// <summary>
		/// Stops the service. All listeners will stop listening,
		/// all connections will be terminated and the DB schema
		/// files unloaded
		/// </summary>
		public virtual void Stop()
		{
			try
			{

				// Waits with no timeout until the background startup has finished or been
				// cancelled, so Stop never tears down a half-started service.
				if (_bStartCalled)
				{
					_evCancelTryStart.Set();
					_evStartBlockingTimeout.WaitOne();
				}

				bool bStopCompleted = false;
				// Checked once outside the lock to skip locking when nothing is running, and again
				// inside it because a concurrent Stop may have completed in between.
				if (_bIsStarted)
				{
					using (TimedLock lockMe = TimedLock.Lock(this))
					{
						if (_bIsStarted)
						{
							// The current round-trip block and mirroring settings are saved here
							// and restored in the finally block, so shutdown does not leave them
							// changed.
							bool bBlockRoundTripOld = DAOFactory.BlockRoundTrip;
							bool bDisableMirroringOld = Privitix.RPCMirrorer.DISABLE_MIRRORING;
							try
							{
								DAOFactory.StartRoundTrip(DAOFactory.PoolID.Startup);
								DAOFactory.BlockRoundTrip = false;
								// Mirroring is switched off for the whole shutdown, as it is
								// during startup.
								Privitix.RPCMirrorer.DISABLE_MIRRORING = true;

								_nlog.Error("Trying to stop application...");

								_nlog.Error("Stop service plugins...");
								this._UnloadAndStopServicePlugins();

								_nlog.Error("Stop license check...");
								// The timer is disposed before the database block is enabled, so
								// no new licence check starts during shutdown.
								_licTimer.Dispose();

								try
								{
									_nlog.Error("BlockEnabled = true...");
									// While the block is enabled, _Check returns without doing
									// anything. The block is lifted again in the inner finally
									// block.
									DAOFactory.BlockEnabled = true;

									_nlog.Error("Wait for all current RoundTrips to complete...");

									// Give every batching listener a chance to finish and empty its batch completely
									using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.Stop"))
									{
										// Loops until every listener reports zero busy round
										// trips, checking every 500 ms. There is no upper limit,
										// so a listener whose count never reaches zero keeps Stop
										// here.
										bool bWaitAgain = false;
										do
										{
											bWaitAgain = false;
											for (int i = 0; i < _listListeners.Count; ++i)
											{
												NmeaListener listener = (NmeaListener)_listListeners[i];
												int iUsed = listener.BusyRoundTrips;
												if (iUsed > 0)
												{
													_nlog.Error("Listener {0}.{1} has {2} round trips active. Will wait another second and check again...", listener.ProtocolID, listener.Transport, iUsed);
													bWaitAgain = true;
												}
											}

											//No sense in bussy loop!
											if (bWaitAgain)
												Thread.Sleep(500);
										}
										while (bWaitAgain);
									}

									_nlog.Error("ShutDown all connections on all listeners....");

									// Shut down all conncetions gracefully
									for (int i = 0; i < _listListeners.Count; ++i)
									{
										NmeaListener listener = (NmeaListener)_listListeners[i];
										listener.ShutDown();
									}

									_nlog.Error("Flush all SharedBatch data to disk. Wait until completed...");
									SharedBatch.GetSingleton().ShutDown();

									_nlog.Error("Dispose all connections. Which by now should have all their data written to disk...");
									// NOW, close their connections
									using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_rwLockListeners, "GateApplication.Stop"))
									{
										for (int i = 0; i < _listListeners.Count; ++i)
										{
											NmeaListener listener = (NmeaListener)_listListeners[i];
											_StopListener(listener);
										}
									}

									_nlog.Error("Flush list...");
									using (TimedReaderWriterLock.WriterLock(_rwLockListeners, "GateApplication.Stop"))
									{
										// Each listener leaves the provider manager (as _RemoveListener
										// does) and is returned to the loadable factory before the list
										// is cleared. After that, no listener is referenced from here.
										_listListeners.ForEach((listener) => { _providerManager.RemoveMessageListener(listener as MessageListener); _releaseNmeaListener((NmeaListener)listener); });
										_listListeners.Clear();
									}

									RoundTripDispatcher.Dispose();
									
									_nlog.Error("Stop manager (and thereby all providers)...");
									// Providers are stopped only after all listeners are gone, so
									// no message listener still feeds them.
									_providerManager.Stop();

								}
								finally
								{
									DAOFactory.BlockEnabled = false;
								}

								// Group managers are disposed under the reader lock, and the list
								// is cleared afterwards under the writer lock.
								using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(_rwLockGroupManagers, "GateApplication.Stop"))
								{
									for (int i = 0; i < _listGroupManagers.Count; ++i)
									{
										GateGroupManager groupManager = (GateGroupManager)_listGroupManagers[i];
										groupManager.Dispose();
									}
								}

                                using (Privitix.Threading.TimedReaderWriterLock.WriterLock(_rwLockGroupManagers, "GateApplication.Stop"))
                                {
                                    _listGroupManagers.Clear();
                                }

								_nlog.Error("_StopPushListeners...");
								this._StopPushListeners();
							    _nlog.Error("_StopRpcListeners...");
								this._StopRpcListeners();

								_nlog.Error("_schedulerManager.ShutdownAll();...");
								_schedulerManager.ShutdownAll();

								Privitix.Profiling.ProfilerManager.Flush();
								QueuedLinkRecordWriter.Finish();


								Privitix.WorkQueue.ClearSingleton();

								// _bIsStarted becomes false only after every resource has been
								// released, so RegisterListener and GetOutgoingConnection still
								// see the service as started during shutdown.
								ClearAllCaches();
								_bIsStarted = false;
								
								bStopCompleted = true;
								_nlog.Error("Application stopped!");
							}
							finally
							{
								Privitix.RPCMirrorer.DISABLE_MIRRORING = bDisableMirroringOld;
								DAOFactory.BlockRoundTrip = bBlockRoundTripOld;
								DAOFactory.EndRoundTrip("WelmeRel Service shoutdown completed");
							}

						}
					}

					// ApplicationStopped is raised only when this call performed the full
					// shutdown, outside the instance lock.
					if (bStopCompleted)
						ApplicationStopped(this, EventArgs.Empty);

				}

			}
			catch (Exception ex)
			{
				_nlog.ErrorException("Error stopping application", ex);
				throw;
			}
			finally
			{
				// Runs even when the service was never started or the shutdown threw. The factory
				// is released before the container is disposed, and both fields are nulled, so a
				// later Start bootstraps a fresh container.
				if (_container != null)
				{
					if (_loadableFactory != null)
						_container.Release(_loadableFactory);
					this._disposeIocContainer(_container);
					_loadableFactory = null;
					_container = null;
				}
			}
		}

		/// <summary>
        /// Delegate defintions for events
        /// that are raised from this class
        /// </summary>
		public delegate void NewConnectionHandler(GateApplication service, NmeaListener nmeaListener, NmeaConnection nmeaConn);
		/// <summary>
		/// The event is raised when a new connection is successfully connected and authenticated.
		/// </summary>
		public delegate void NewAuthenticatedConnectionHandler(GateApplication service, NmeaListener nmeaListener, NmeaConnection nmeaConn);
		public delegate void DisconnectedHandle(GateApplication service, NmeaListener nmeaListern, NmeaConnection nmeaConn);

        public delegate void LoginFailedHandler(NmeaConnection nmeaConn, string strDomain, string strUsername, string strPassword);

        /// <summary>
        /// This event is raised when a new connection is avaiable.
        /// The connection may not yet be succesfully connected or authenticated.
        /// This event should be used from network providers to watch off new connections
        /// and use it in the provider
        /// Use NewAuthenticatedConnection to find new connections where you are certain the
        /// connection has been succesfully authenticated
        /// </summary>
		public event NewConnectionHandler NewConnection;

		/// <summary>
		/// This event is raised when a new connection is avaiable and has been successfully
		/// connected and authenticated
		/// </summary>
		public event NewAuthenticatedConnectionHandler NewAuthenticatedConnection;
		public event DisconnectedHandle Disconnected;
        public event LoginFailedHandler LoginFailed;

		/// <summary>
		/// Dispatches a new connection to all other event recievers
		/// </summary>
		/// <param name="nmeaListener"></param>
		/// <param name="nmeaConn"></param>
		private void _listener_NewConnection(NmeaListener nmeaListener, NmeaConnection nmeaConn)
		{
            // Unsubscribed again in listener_Disconnected, so the connection does not stay
            // attached to this instance after it disconnects.
            nmeaConn.LoginFailed += this.nmeaConn_LoginFailed;

			if (NewConnection != null)
			{
				// Each handler is called on its own and its exceptions are only logged, so one
				// failing subscriber does not stop the others from being called.
				foreach (NewConnectionHandler newConnection in NewConnection.GetInvocationList())
				{
					try
					{
						newConnection(this, nmeaListener, nmeaConn);
					}
					catch (Exception ex)
					{
						_nlog.ErrorException(ex.GetType().ToString(), ex);
					}
				}
			}
		}

		/// <summary>
		/// Adds the new connection to the managers and forwards the NewConnection event
		/// </summary>
		/// <param name="nmeaConn"></param>
		private void _nmeaListener_NewAuthenticatedConnection(NmeaListener nmeaListener, NmeaConnection nmeaConn)
		{
			// A connection that is already trusted was added to the group managers earlier, so it
			// is not added again. Any failure while adding is logged and rethrown to the listener,
			// and in that case the NewAuthenticatedConnection event is not raised.
			if (!nmeaConn.TrustedConnection)
			{
				// This connection will only be a trusted connection if it has already been
				// added. This means that this connection has been checked previously in the batching at the listener
				try
				{
					// This loop runs without taking _rwLockGroupManagers.
					foreach (GateGroupManager groupManager in _listGroupManagers)
					{
						groupManager.AddNmeaConnection(nmeaConn);
					}
				}
				catch (Exception ex)
				{
					_nlog.ErrorException(ex.GetType().ToString(), ex);
					throw;
				}
			}

			if (NewAuthenticatedConnection != null)
			{
				foreach (GateApplication.NewAuthenticatedConnectionHandler newConnection in NewAuthenticatedConnection.GetInvocationList())
				{
					try
					{
						newConnection.Invoke(this, nmeaListener, nmeaConn);
					}
					catch (Exception ex)
					{
						_nlog.ErrorException(string.Format("Delegate: {0}, target {1}", newConnection, newConnection.Target), ex);
					}
				}
			}
		}

		/// <summary>
		/// Forwards the disconnected event
		/// </summary>
		/// <param name="nmeaConn"></param>
		private void listener_Disconnected(NmeaListener nmeaListener, NmeaConnection nmeaConn)
		{
            nmeaConn.LoginFailed -= this.nmeaConn_LoginFailed;

			if (Disconnected != null)
			{
				foreach (DisconnectedHandle handlers in Disconnected.GetInvocationList())
				{
					try
					{
						handlers(this, nmeaListener, nmeaConn);
					}
					catch (Exception ex)
					{
						_nlog.ErrorException(string.Format("Delegate: {0}, target {1}", handlers, handlers.Target), ex);
					}
				}
			}
		}

        private void nmeaConn_LoginFailed(NmeaConnection nmeaConn, string strDomain, string strUsername, string strPassword)
        {
            if (this.LoginFailed != null)
            {
                foreach (LoginFailedHandler del in this.LoginFailed.GetInvocationList())
                {
                    try
                    {
                        del(nmeaConn, strDomain, strUsername, strPassword);
                    }
                    catch (Exception ex)
                    {
                        _nlog.ErrorException(string.Format("Delegate: {0}, target {1}", del, del.Target), ex);
                    }
                }
            }
        }

		#region Install commands

		private void _RegisterCommands()
		{
			GateCmdReader loader = GateCmdReader.GetSingleton();
			List<GateCmd> list = new List<GateCmd>(loader.GetAll());

			DeviceDefinitionReader loader2 = new DeviceDefinitionReader();
			foreach (DeviceDefinition definition in loader2.LoadAll())
			{
				if (definition.Upgradable)
				{
					definition.RegisterCommands(list);
				}
			}
		}

		#endregion


		#region DatabasePackage install (Only for Database In A Box)
		private void _InstallAvailableDatabasePackages()
		{
			string absolutePath = Privitix.Configuration.ServerConfiguration.PackagesAbsolutePath;
			// Without the DatabaseType setting, no package is installed; this is only logged.
			string stringDatabaseType = System.Configuration.ConfigurationManager.AppSettings["DatabaseType"];

			if (stringDatabaseType != null)
			{
				_nlog.Info("Search for database packages in {0} for {1}", absolutePath, stringDatabaseType);
				PackageManager packageManager = new PackageManager(absolutePath, stringDatabaseType);
				Package[] availablePackages;
				// Asks for available packages again after each pass and stops only when the
				// manager returns null or an empty array.
				while (true)
				{
					availablePackages = packageManager.GetAvailablePackages();
					if (availablePackages == null || availablePackages.Length == 0)
					{
						break;
					}
					foreach (Package availablePackage in availablePackages)
					{
						availablePackage.Install(false);
					}
				}
			}
			else
			{
				_nlog.Info("The key DatabaseType was not specified in the application config file.");
			}
		}
		#endregion

		// Database packages to be isntalled last
		private void _PostDatabaseInstall()
		{
			// Any failure is logged and not rethrown, so startup continues without the
			// post-install packages.
			try
			{
				// I had to hard code this path because the notion would not resolve the PostDbInstallPackages.
				string absolutePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\IIS\Packages\PostDbInstallPackages"));

				// should really use the DbManager to get this or something. This was all in the DMs makes more sense
				// to be there, but we could not fit all the code in the initial DM install.
				string strDBType = System.Configuration.ConfigurationManager.AppSettings["DatabaseType"];

				_nlog.Info("Search for post database packages in {0} for {1}",
					absolutePath,
					strDBType);

				if (absolutePath != null)
				{
					if (strDBType != null)
					{
						PackageManager packageManager = new PackageManager(absolutePath, strDBType);
						Package[] availablePackages;
						while (true)
						{
							availablePackages = packageManager.GetAvailablePackages();
							if (availablePackages == null || availablePackages.Length == 0)
							{
								break;
							}
							foreach (Package availablePackage in availablePackages)
							{
								availablePackage.Install(false);
							}
						}
					}
				}
				else
				{
					_nlog.Info("The PostDbInstallPkgPath was null.");
				}
			}
			catch (Exception ex)
			{
				_nlog.ErrorException(ex.GetType().ToString(), ex);
			}
		}




		#region Listener loader

		private void _RegisterListenerTypes()
		{
			// Fetch settings / Overrider settings to use
			string strAddress = System.Configuration.ConfigurationManager.AppSettings["ServerAddress"];

			IPAddress myAddress = IPAddress.Any;
			// Without a ServerAddress setting, the address is IPAddress.Any. A value that cannot
			// be parsed stops the whole listener registration with a FormatException.
			if (strAddress != null && !IPAddress.TryParse(strAddress, out myAddress))
			{
				throw new FormatException(string.Format("Failed to parse ip address '{0}'", strAddress));
			}

			ListenerReader loader1 = new ListenerReader();
			loader1.LoadEnabled(false);

			foreach (LoadableType loadableType in loader1.LoadLoadableTypes)
			{
				NmeaListener listener = null;

				string strPort = null;

				try
				{
					bool bEnabled = loadableType.GetBool("enabled");

					listener = null;
					if (bEnabled)
					{
						listener = _loadNmeaListener(loadableType);

						//By oveeriding this configuration, changing the ip in welmerel server ip, would lead to that the listeners addresses would not be changed.
						if (loadableType.GetString("server_address") == null)
						{
							listener.ServerAddress = myAddress;

							listener.Update();
						}
					}
					else
					{
						// Only overriding settings if enabled, and settings have not been configured previously.

						if (loadableType.GetString("server_address") == null)
						{
							// A disabled listener is enabled automatically only on first install,
							// that is when no address is stored and its type has a port setting.
							// The WelmeRel TCP and UDP listeners fall back to older setting names.
							switch (loadableType.ToString())
							{
								case "WelmeRel.Online.Net.Tcp.WelmeRelTcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["TcpNmeaPort"];
									if (strPort == null)
										strPort = System.Configuration.ConfigurationManager.AppSettings["NmeaPort"];
									//Backward compability
									if (strPort == null)
										strPort = System.Configuration.ConfigurationManager.AppSettings["WelmeRelTcpPort"];

									break;
								case "WelmeRel.Online.Net.Udp.WelmeRelUdpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["UdpNmeaPort"];
									if (strPort == null)
										strPort = System.Configuration.ConfigurationManager.AppSettings["WelmeRelUdpPort"];

									break;
								case "WelmeRel.Online.Net.Sms.WelmeRelSmsListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["WelmeRelSms"];
									break;
								case "WelmeRel.TeamSharp.TeamTcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["TeamSharpTcpPort"];
									break;
								case "WelmeRel.TeamSharp.TeamSharpSmsListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["TeamSharpSms"];
									break;
								case "WelmeRel.Jalterex.TelTcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["JalterexTcpPort"];
									break;
								case "WelmeRel.TK100.TK100UdpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["TK100UdpPort"];
									break;
								case "WelmeRel.TK100.TK100TcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["TK100TcpPort"];
									break;
								case "WelmeRel.TK100.TK100SmsListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["TK100Sms"];
									break;
								case "WelmeRel.Portman.PortmanUdpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["PortmanUdpPort"];
									break;
								case "WelmeRel.Portman.PortmanTcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["PortmanTcpPort"];
									break;
								case "WelmeRel.FlexTrack.FlexTcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["FlexTcpPort"];
									break;
								case "WelmeRel.Trimble.TrimbleUdpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["TrimbleUdpPort"];
									break;
								case "WelmeRel.Trimble.TrimbleTcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["TrimbleTcpPort"];
									break;
								case "WelmeRel.NmeaPipe.SmartPipeUdpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["SmartPipeUdpPort"];
									break;
								case "WelmeRel.NmeaPipe.SmartPipeTcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["SmartPipeTcpPort"];
									break;
								case "WelmeRel.SelvoVel.SelvoVelUdpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["SelvoVelUdpPort"];
									break;
								case "WelmeRel.SelvoVel.SelvoVelTcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["SelvoVelTcpPort"];
									break;
								case "WelmeRel.SelvoVel.SelvoVelSmsListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["SelvoVelSms"];
									break;
								case "WelmeRel.GlobalSat.GlobalSatTcpListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["GlobalSatTcpPort"];
									break;
								case "WelmeRel.GlobalSat.GlobalSatSmsListener":
									strPort = System.Configuration.ConfigurationManager.AppSettings["GlobalSatSms"];
									break;
								default:
									strPort = null;
									break;
							}
						}

						if (strPort != null)
						{
							// This is the first time we are installing this listener
							// and a port was supplied. So we enable it
							
							int iPort = int.Parse(strPort);
							listener = _loadNmeaListener(loadableType);
							listener.ServerPort = iPort;
							listener.ServerAddress = myAddress;
							listener.Enabled = true;
							listener.Update();
						}
						else
						{
							// Dont load something that the admin may configure to another port later
							// This fixes a nasty bug
							listener = _loadNmeaListener(loadableType);
							listener.ServerAddress = myAddress;
							listener.Update();
							_releaseNmeaListener(listener);
							listener = null;
						}
					}

					// Registered only when it is enabled, or was enabled just now.
					if (listener != null)
					{
						RegisterListener(listener);
					}
				}
				catch (Exception ex)
				{
					_nlog.ErrorException(ex.GetType().ToString(), ex);
				}
			}
		}

		private NmeaListener _loadNmeaListener(LoadableType typeListener)
		{
			return this._loadInstanceByLoadableType<NmeaListener>(typeListener);
		}

        private T _loadInstanceByLoadableType<T>(LoadableType typeListener)
            where T : class, ILoadable
        {
            // Loading requires Start to have created the factory first.
            if (_loadableFactory == null)
                throw new InvalidOperationException("The loadable factory was not instanciated yet.");

            ILoadable loadable = _loadableFactory.Create(new ComponentNameWrapper(typeListener.TypeName));
            ILoadable instance = TypeManager.Load(loadable, typeListener);
            // Returns null when the loaded instance is not a T.
            return instance as T;
        }

        private void _releaseLoadables(IEnumerable<ILoadable> instances)
        {
            // Does nothing once the factory has been set to null, which happens at the end of
            // Stop.
            if (_loadableFactory != null)
                _loadableFactory.Release(instances);
        }

        private void _releaseLoadable(ILoadable instance)
        {
            if (_loadableFactory != null)
                _loadableFactory.Release(instance);
        }

		private void _releaseNmeaListener(NmeaListener listener)
		{
            _releaseLoadable(listener);
		}

        #endregion
		#region System Login
		private void _InstallSystemUser()
		{
			// Creating the system user and the system device is done through their constructors
			// alone.
			SystemUser systemUser = new SystemUser();

			_AddToSystemGroup(systemUser);

			WelmeRelProtocol welmeRelPrt = new WelmeRelTcpProtocol(null);

			new SystemDevice(welmeRelPrt);
		}

		private void _InstallSmsTestGateUser()
		{
			GateUser userSms = new GateUser();
			try
			{
				// The lookup uses both the username and the password, so a stored user with a
				// different password is not found, and a new user is created.
				userSms.LoadByUsernameAndPassword(User.SMSTEST_USERNAME, User.SMSTEST_PWD);
			}
			catch (UserNotFoundException)
			{
				userSms.Username = User.SMSTEST_USERNAME;
				userSms.Password = User.SMSTEST_PWD;
                // System users are created deactivated.
                userSms.IsActivated = false;
				userSms.Description = "SMSTEST USER";
				userSms.Update();
			}
			_AddToSystemGroup(userSms);
		}

		private void _InstallCommandUser()
		{
			GateUser userCmd = new GateUser();
			try
			{
				userCmd.LoadByUsernameAndPassword(User.CMD_USERNAME, User.CMD_PWD);
			}
			catch (UserNotFoundException)
			{
				userCmd.Username = User.CMD_USERNAME;
				userCmd.Password = User.CMD_PWD;
                userCmd.IsActivated = false;
				userCmd.Description = "COMMAND SYSTEM USER";
				userCmd.Update();
			}

			Device devCmds = new Device();
			try
			{
				devCmds.LoadByNameAndOwner("_CMDDEVICE", userCmd);
			}
			catch (DeviceNotFoundException)
			{
				devCmds.DeviceName = "_CMDDEVICE";
				devCmds.DeviceOwnerID = userCmd.ID;
				devCmds.ProtocolID = "WelmeRel";
				devCmds.Update();
			}

			Device devBckGrnd = new Device();
			try
			{
				devBckGrnd.LoadByNameAndOwner("_BACKGROUND", userCmd);
			}
			catch (DeviceNotFoundException)
			{
				devBckGrnd.DeviceName = "_BACKGROUND";
				devBckGrnd.DeviceOwnerID = userCmd.ID;
				devBckGrnd.ProtocolID = "WelmeRel";
				devBckGrnd.Update();
			}

			_AddToSystemGroup(userCmd);
		}

		private void _InstallBatchCommandUser()
		{
			GateUser userCmd = new GateUser();
			try
			{
				userCmd.LoadByUsernameAndPassword(User.BATCHCMD_USERNAME, User.BATCHCMD_PWD);
			}
			catch (UserNotFoundException)
			{
				userCmd.Username = User.BATCHCMD_USERNAME;
				userCmd.Password = User.BATCHCMD_PWD;
				userCmd.Description = "BATCH COMMAND SYSTEM USER";
                userCmd.IsActivated = false;
				userCmd.Update();
			}

			Device devCmds = new Device();
			try
			{
				devCmds.LoadByNameAndOwner("_BATCHCMDDEVICE", userCmd);
			}
			catch (DeviceNotFoundException)
			{
				devCmds.DeviceName = "_BATCHCMDDEVICE";
				devCmds.DeviceOwnerID = userCmd.ID;
				devCmds.ProtocolID = "WelmeRel";
				devCmds.Update();
			}

			_AddToSystemGroup(userCmd);
		}

		private void _InstallDeployPackageInstallerGateUser()
		{
			GateUser deployPackageInstaller = new GateUser();

			try
			{
				deployPackageInstaller.LoadByUsernameAndPassword(User.DEPLOYPACKAGEINSTALLER_USERNAME, User.DEPLOYPACKAGEINSTALLER_PWD);
			}
			catch (UserNotFoundException)
			{
				deployPackageInstaller.Username = User.DEPLOYPACKAGEINSTALLER_USERNAME;
				deployPackageInstaller.Password = User.DEPLOYPACKAGEINSTALLER_PWD;
                deployPackageInstaller.IsActivated = false;
				deployPackageInstaller.Description = "DEPLOY PACKAGE INSTALLER USER";
				deployPackageInstaller.Update();
			}

			Device deployPackageInstallerDevice = null;

			try
			{
				deployPackageInstallerDevice = new Device();
				deployPackageInstallerDevice.LoadByNameAndOwner("_DEPLOYPACKAGEINSTALLERDEVICE", deployPackageInstaller);
			}
			catch (DeviceNotFoundException)
			{
				deployPackageInstallerDevice = new Device();
				deployPackageInstallerDevice.DeviceName = "_DEPLOYPACKAGEINSTALLERDEVICE";
				deployPackageInstallerDevice.DeviceOwnerID = deployPackageInstaller.ID;
				deployPackageInstallerDevice.ProtocolID = "WelmeRel";
				deployPackageInstallerDevice.Update();
			}


			_AddToSystemGroup(deployPackageInstaller);
		}

		private void _InstallExternalUser()
		{
			GateUser extUserCmd = new GateUser();
			try
			{
				extUserCmd.LoadByUsernameAndPassword(User.EXTERNALUSER_USERNAME, User.EXTERNALUSER_PWD);
			}
			catch (UserNotFoundException)
			{
				extUserCmd.Username = User.EXTERNALUSER_USERNAME;
				extUserCmd.Password = User.EXTERNALUSER_PWD;
				extUserCmd.Description = "OWNS EXTERNAL RESOURCES";
                extUserCmd.IsActivated = false;
				extUserCmd.Update();
			}
			_AddToSystemGroup(extUserCmd);
		}

		/// <summary>
		/// Creates the _SYSTEM group on first use. A user who is already a member is not added a
		/// second time.
		/// </summary>
		private void _AddToSystemGroup(User user)
		{
			// Add user to group _SYSTEM
			Group systemGroup = new Group();
			try
			{
				systemGroup.LoadByName("_SYSTEM");
			}
			catch (GroupNotFoundException)
			{
				systemGroup.Name = "_SYSTEM";
				systemGroup.Update();
			}

			if (!systemGroup.IsInGroup(user.ID))
			{
				systemGroup.AddUser(user);
				systemGroup.Update();
			}
		}

		private void _SystemLogin()
		{
			TableExistenceCheckDAOSQL tableExistenceDAO = InstallDBDAOFactory.GetDAOFactory().GetTableExistenceCheckDAO() as TableExistenceCheckDAOSQL;
			// Does nothing until the users table exists, for example on a database that has not
			// been installed yet.
			if (tableExistenceDAO.TableExists("users"))
			{
				_InstallSystemUser();
				GateUser systemUser = new GateUser();
				systemUser.LoadByUsername(User.SYSTEM_USERNAME);
				Privitix.Directory.AuthenticationManager manager = new Privitix.Directory.AuthenticationManager();
				// Creates a session for the system user; it is used by startup and by each licence
				// check.
				manager.CreateSession(systemUser, "system");
			}
		}
		#endregion

		#region Object event

		public int ID
		{
			// There is only one instance of this class, so the object-event ID is always 1.
			get { return 1; }	// One instance of this class
		}

		#endregion

		#region Migration
		private void _MigratePasswords()
		{
			// The migration runs only while the PASSWORDS_MIGRATED site setting is false. The flag
			// is written in the same transaction as the migration, and the site settings cache is
			// reset after the commit.
			bool bPasswordMigrated = Convert.ToBoolean(SettingsManager.GetSiteSettings().GetValue("PASSWORDS_MIGRATED"));
			if (!bPasswordMigrated)
			{
				using (AutoTransaction trans = new AutoTransaction())
				{
					PasswordMigration passwordMigration = new PasswordMigration();
					passwordMigration.RunMigration();

					SiteSettings siteSetting = new SiteSettings();
					siteSetting.LoadByNamespace(Settings.WelmeRelServerNamespace);
					siteSetting.SetValue("PASSWORDS_MIGRATED", true);
					siteSetting.Update();

					trans.Commit();
					SettingsManager.ResetSiteSettingsCache();
				}
			}
		}
		#endregion


		#region Legacy Router
		private void _StartLegacyRouter()
		{
			SiteSettings siteSettings = new SiteSettings();
			siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);
			try
			{
				// The router is on by default. If the setting cannot be read, _bStartNmeaRouter
				// keeps its previous value, which starts as true.
				_bStartNmeaRouter = (bool)siteSettings.GetValue("NmeaRouter", null, typeof(bool), true);
			}
			catch (Exception) 
			{
				// This module was not installed for NMEA Router
			}
			if (_bStartNmeaRouter)
			{
				// This has to run while _bIsStarted is still false, because RegisterGroupManager
				// throws after startup.
				RegisterGroupManager(new WelmeRel.Online.Directory.Buddy.BuddyGroupManager());
				RegisterGroupManager(new WelmeRel.Online.Directory.Vehicle.VehicleGroupManager());
			}
			else
			{
				_nlog.Info("NMEA Router disabled");
			}
		}

		#endregion


		#region Start Service

		/// <summary>
		/// Comman method that contains all startup code for the service
		/// </summary>
		private void _StartService()
		{
			//He RPC mirroring become 8 seconds faster if we ish this boolean to true
			Privitix.RPCMirrorer.DISABLE_MIRRORING = true;

			// Starts from empty caches so that nothing from an earlier run in the same process is
			// used.
			ClearAllCaches();
			//For Tracks to be stored as v6 tracks and not as v5 we need the QueuedLinkRecordWriter to be started
            //before we check if we should convert.
			QueuedLinkRecordWriter.Start();

			// Packages are installed before the password migration and the system login, because
			// both of those read from the database schema.
			_InstallAvailableDatabasePackages();

			_MigratePasswords();
			_SystemLogin();

			TrackStorageInfo.SwitchToStorageV6();

			GateGroup.CreateGroupRights();
			//Load instances after upgrade
			TypeManager.RescanLoadableTypes();

			//Try update the database with packages in postdatabaseinstallpackages, e.g v5 to v6
			_PostDatabaseInstall();

			_RegisterCommands();

			// Load NmeaListeners
			_RegisterListenerTypes();

			// Runs after the listeners are registered, so the list of protocols it keeps reflects
			// the enabled listeners.
			_DeleteUnusedProtocols();

			_InstallSmsTestGateUser();

			_InstallDeployPackageInstallerGateUser();

			_InstallCommandUser();

			_InstallBatchCommandUser();

			_InstallExternalUser();

			// Listeners that fail to start are removed here, before providers and plugins start.
			_StartEnabledListeners();

			_StartPushListeners();

			_StartRpcListeners();

			_providerManager.Start();

			_LoadAndStartServicePlugins();

			// Start license check after listeners, since it may take a while if no network connection and we don't want
			// to delay server startup....
			ServerID.CreateServerID();

			// Do license check every day at a random time because every customer shouldn't start everything
			// at the same time....we want to even out the hits over the day...
			// We use the system clock to generate the interval...the number is between 1 and 2 hours
			Random rnd = new Random();
			// The first check runs between 1 and 2 hours after startup, and then every 24 hours.
			// The upper bound of Next is exclusive, so the delay is 3600000 to 7199999 ms. The
			// period is 24 * 3600 * 1000 = 86400000 ms.
			int dueTime = rnd.Next(3600000, 7200000);
			_licTimer = new System.Threading.Timer(new TimerCallback(_Check), null, dueTime, 24 * 3600 * 1000);

			_schedulerManager.GetDefaultScheduler();

			_StartLegacyRouter();

			Privitix.RPCMirrorer.DISABLE_MIRRORING = false;

			_nlog.Info("NMEA Service started!");

			// _bIsStarted is still false while _RegisterListenerTypes calls RegisterListener, so
			// the listeners are only added to the list at that point. They are actually started
			// later by _StartEnabledListeners.
			_bIsStarted = true;

			// Initialization procedures run only after _bIsStarted is true. A procedure that fails
			// to load or initialise is logged and skipped, and the remaining procedures still run.
			TypeCollection initProcedures = new TypeCollection();
			initProcedures.LoadByBaseType(typeof(ServiceInitializationProcedure));
			foreach (LoadableType loadableType in initProcedures)
			{
				try
				{
					var initProcedure = this._loadInstanceByLoadableType<ServiceInitializationProcedure>(loadableType);
					if (initProcedure != null)
						initProcedure.Initialize();
				}
				catch (Exception ex)
				{
					_nlog.ErrorException(ex.GetType().ToString(), ex);
				}
			}

			_nlog.Info("Signaling object event Started");
			var om = new Privitix.ObjectEvent.ObjectEventManager();
			om.Signal(this, "Started", null);
		}

		/// <summary>
		/// Called when the database block is lifted after startup. It raises an event to report
		/// that the system is started and back online.
		/// </summary>
		private void _PostBlockStartup()
		{
			try
			{
				//After the database is enabled (the web application is down and no than the dataabase isnt accesible) we should clear our cache for roles and users. Because they may hav changes meanwhile we had a connection problem
				Privitix.Directory.Security.RoleTagStore.GetInstance().Clear(true);
				Privitix.Directory.UserTagStore.GetInstance().Clear(true);
				CmdQueueManager.Manager.Start();
				_schedulerManager.StartAll();

				// Each ApplicationStarted handler is called separately; an exception is logged and
				// the remaining handlers still run.
				foreach (EventHandler handler in ApplicationStarted.GetInvocationList())
				{
					try
					{
						handler(this, EventArgs.Empty);
					}
					catch (Exception ex)
					{
						_nlog.ErrorException(string.Format("ApplicatoinStarted.EventHandler: {0}, target {1}", handler, handler.Target), ex);
					}

				}
			}
			finally
			{
				// Removes this handler so that it runs only once for each startup.
				DAOFactory.OnBlockDisabled -= new DAOFactory.BlockEnabledHandler(_PostBlockStartup);
			}
		}
		#endregion

		#region Check
		/// <summary>
		/// Check licenses used by all loaded managers/loehndables
		/// </summary>
		private void _Check(object state)
		{
			// Skips the check while the database block is enabled, which is the case during
			// startup and shutdown. The timer tries again at the next period.
			if (DAOFactory.BlockEnabled)
			{
				// This flag is silence while the database is down, otherwise we can waste
				// too many resources
				return;
			}
			// Each check runs in its own round trip and session round trip, and both are ended in
			// the finally block whether or not the check succeeds.
			DAOFactory.StartRoundTrip(DAOFactory.PoolID.Startup);
			try
			{
				try
				{
					// Makes sure a system session exists before the licence check.
					_SystemLogin();
					LicenseManager manager = new LicenseManager();
					manager.Check();
				}
				catch (Exception ex)
				{
					// Log it
					_nlog.ErrorException(ex.GetType().ToString(), ex);
				}
			}
			finally
			{
				Session.EndSessionRoundTrip();
				DAOFactory.EndRoundTrip("License check");
			}
		}

		public bool NmeaRouterStarted
		{
			get { return _bStartNmeaRouter; }
		}

		private bool _bStartNmeaRouter = true;

		#endregion


	}
}
