using System;
using System.Collections;
using System.Security;
using System.Collections.Generic;
using System.Threading;

using Privitix.DAO;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Profiling;
using Privitix.Localization;
using Privitix.Mail;
using Privitix.Threading;
using Privitix.Directory;


using WelmeRel.Online.Directory.Sms;
using WelmeRel.Online.Directory;
using WelmeRel.Online;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Providers;

using NLog;

#if !PocketPC
using System.Web;
using System.Web.Security;
#endif

namespace WelmeRel.Online.Net
{
	/// <summary>
	/// The manager of all providers in the system.
	/// </summary>
	public class ProviderManager
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		private ArrayList m_listMessageProviders = null;
		private ArrayList m_listMessageListeners = new ArrayList();
		private ReaderWriterLock m_rwLockProvider = new ReaderWriterLock();
        private ReaderWriterLock m_rwLockListeners = new ReaderWriterLock();
		private UnknownMessageListener m_unknownListener = null;

		/// <summary>
		/// Load all the Message Providers that is of class MessageProvider (dll) and are enabled
		/// Note that raw providers (non c# compiled) are not loaded with this method.
		///
		/// All MessageProviders will be loaded with Compiled=0, since this method is only for
		/// loading .net providers
		/// </summary>
		protected virtual ArrayList LoadMessageProviders()
		{
			m_nlog.Info("Loading Message Providers");
			Privitix.Message.ProviderReader provReader = new Privitix.Message.ProviderReader();
			provReader.LoadEnabled(true);
			ArrayList list = new ArrayList();
			foreach (MessageProvider provider in provReader.LoadableInstances)
			{
				if (provider.Enabled)
				{
					list.Add(provider);
				}
			}
			return list;
		}

		/// <summary>
		/// Register a MessageListener.
		/// </summary>
		/// <param name="msgListener">The listener.</param>
		public virtual void AddMessageListener(MessageListener msgListener)
		{
            if (msgListener != null)
            {
                using (TimedReaderWriterLock.WriterLock(m_rwLockListeners, "ProviderManager.AddMessageListener"))
                {
				    m_listMessageListeners.Add(msgListener);				
                }
				
				if (typeof(UnknownMessageListener) == msgListener.GetType())
				{
					m_unknownListener = msgListener as UnknownMessageListener;
				}					
			}
		}

		/// <summary>
		/// Removes a MessageListener.
		/// </summary>
		/// <param name="msgListener">The object.</param>
		public virtual void RemoveMessageListener(MessageListener msgListener)
		{
			if (msgListener != null)
			{
                using (TimedReaderWriterLock.WriterLock(m_rwLockListeners, "ProviderManager.RemoveMessageListener"))
                {
				    m_listMessageListeners.Remove(msgListener);		
                }			
			}
		}

		/// <summary>
		/// Called whenever a message is received from a MessageProvider
		/// </summary>
		/// <param name="msgProvider">MessageProvider</param>
		/// <param name="msgIncomming">ProviderMessage</param>
		private void provider_MessageReceived(MessageProvider msgProvider, ProviderMessage msgIncomming)
		{			
			MessageListener msgListener = null;
            using (TimedReaderWriterLock.ReaderLock(m_rwLockListeners, "ProviderManager.provider_MessageReceived"))
            {
			    //find compatible listener
			    for (int i = 0; i < m_listMessageListeners.Count; i++)
			    {
				    msgListener = (MessageListener) m_listMessageListeners[i];
					try
					{
						bool compatible = msgListener.IsCompatible(msgIncomming);
						if (compatible)
							break;
					}
					catch (Exception ex)
					{
						m_nlog.ErrorException("IsCompatible() failed", ex);
					}
						
				    msgListener = null;
			    }			
            }
			
			if (msgListener != null)
			{
				//**************************************************************
				// Handle message by listener
				//**************************************************************
				msgListener.MessageFromProvider(msgIncomming);
			}
			else
			{
                if (m_unknownListener != null)
                {
                    // forward all messages to the unknown listener.
                    m_unknownListener.MessageFromProvider(msgIncomming);
                }
                
                // no listener for parsing this message has been implemented
                string strError = string.Format("No compatible listener found for {0}", msgIncomming);
				m_nlog.Info(strError);
				ProfilerManager.ProfileError(strError);
			}
		}

		/// <summary>
		/// Reset the queue for a specified device
		/// </summary>
		/// <param name="iDeviceID"></param>
		public void ResetQueue(int iDeviceID)
		{
			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.ResetQueue"))
			{
				foreach (MessageProvider provider in m_listMessageProviders)
				{
					QueuedMessageProvider queue = provider as QueuedMessageProvider;
					if (queue != null && queue.IsStarted)
					{
						try
						{
							queue.ResetOutgoingQueue(iDeviceID);
						}
						catch (Exception ex)
						{
							m_nlog.ErrorException(ex.GetType().ToString(), ex);
						}
					}
				}
			}
		}

		public void QueueMessageForSending(ProviderMessage msg, Device devReceiver, User usrSender)
		{
			string label = msg != null ? msg.OutgoingRouteLabel : null; // could have been set in ProviderMessageSMSAdapter
			
			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.ResetQueue"))
			{
				QueuedMessageProvider matchingProvider = null;

				if (label == null)
				{
					if (IsMessageSms(msg))
					{
						matchingProvider = GetMatchingSmsProvider(msg);
					}
					else
					{
						foreach (MessageProvider provider in m_listMessageProviders)
						{
							QueuedMessageProvider queued = provider as QueuedMessageProvider;
							if (queued != null && queued.IsStarted && queued.DefaultProvider)
							{
								matchingProvider = queued;
								break;
							}
						}
					}
				}
				else
				{
					foreach (MessageProvider provider in m_listMessageProviders)
					{
						QueuedMessageProvider queued = provider as QueuedMessageProvider;
						if (queued != null && queued.IsStarted && String.Compare(label, queued.RouteLabel, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						{
							matchingProvider = queued;
							break;
						}
					}
				}

				if (matchingProvider != null)
				{
					matchingProvider.QueueMessageForSending(msg, devReceiver, usrSender);
					return;
				}
			}

			// We didn't get all the way through to the QueueMessageForSending method above so we are missing a provider. 
			throw new NotFoundException(String.Format("No message provider found for route label {0}. Message {1} not sent.", label, msg));
			
		}

		/// <summary>
		/// Start listening on port
		/// </summary>
		public void Start()
		{
		    DAOFactory.EnsureConnection();

			using (TimedReaderWriterLock.WriterLock(m_rwLockProvider, "ProviderManager.Start"))
			{
				m_listMessageProviders = LoadMessageProviders();
			}

			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.Start"))
			{
				foreach (MessageProvider client in m_listMessageProviders)
				{
					try
					{
						client.MessageReceived += new MessageProvider.MessageReceivedHandler(provider_MessageReceived);
						client.Start();
						m_nlog.Info("Managed provider started: {0}", client);
					}
					catch (Exception ex)
					{
						m_nlog.ErrorException(string.Format("Error starting Provider = {0}", client), ex);	
					}
				}
			}
		}
		
		
		/// <summary>
		/// Stop and reset all providers
		/// </summary>
		public void Stop()
		{
			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.Stop"))
			{
				foreach (MessageProvider msgProvider in m_listMessageProviders)
				{
					try
					{
						msgProvider.MessageReceived -= new MessageProvider.MessageReceivedHandler(provider_MessageReceived);
						msgProvider.Stop();
					}
					catch (Exception ex)
					{
						m_nlog.ErrorException(string.Format("Failed to stop {0}", msgProvider), ex);
					}					
				}
			}

			using (TimedReaderWriterLock.WriterLock(m_rwLockProvider, "ProviderManager.Stop"))
			{
				m_listMessageProviders.Clear();
			}
		}

		/// <summary>
		/// Get a message provider of a specific type. 
		/// </summary>
		/// <param name="typeProv">The provider type</param>
		/// <returns>null if no instance of type typeProv was found</returns>
		public virtual MessageProvider GetMessageProvider(Type typeProv)
		{
			return this.GetMessageProvider(typeProv, 0);
		}

		/// <summary>
		/// Get a message provider of a specific type
		/// </summary>
		/// <param name="typeProv">The provider type</param>
		/// <param name="iIndex">This index is used if more then one instance exists of the same type</param>
		/// <returns>null if no instance of type typeProv was found at index iIndex</returns>
		public virtual MessageProvider GetMessageProvider(Type typeProv, int iIndex)
		{
			MessageProvider provider = null;
			int iFound = 0;

			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.GetMessageProvider"))
			{
				foreach (MessageProvider msgProvider in m_listMessageProviders)
				{
					if (msgProvider.GetType() == typeProv)
					{
						if (iIndex == iFound)
						{
							provider = msgProvider;
							break;
						}
						iFound++;
					}
				}
			}
			return provider;
		}

		/// <summary>
		/// Get all message providers of a specific type. (only enabled providhers)
		/// </summary>
		/// <param name="typeProv">The provider type</param>
		/// <returns>A list of all message provider of specified type, or empty list</returns>
		public virtual IEnumerable<MessageProvider> GetMessageProvidersByType(Type typeProv)
		{
			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.GetMessageProvidersByType"))
			{
				foreach (MessageProvider msgProvider in m_listMessageProviders)
				{
					if (msgProvider.GetType() == typeProv)
					{
						yield return msgProvider;
					}
				}
			}
		}

		/// <summary>
		/// Get information about the enabled message providers
		/// </summary>
		/// <returns>Provider information in an array</returns>
		public virtual ProviderBag[] GetProviderInformation()
		{
			List<ProviderBag> arrBag = new List<ProviderBag>();

			// start with getting the enabled providers :
			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.GetProviderInformation"))
			{
				// make snapshot list
				if (m_listMessageProviders != null)
				{
					for (int i = 0; i < m_listMessageProviders.Count; i++)
					{
						MessageProvider msgProv = m_listMessageProviders[i] as MessageProvider;
						if (msgProv != null)
						{	
							
							if (msgProv is SmsRouteProvider || msgProv is EmailRouteProvider)
							{
								// SmsRouteProvider and EmailRouteProvider have their own custom methods for returning information.
								continue;
							}

							ProviderBag bag = new ProviderBag(
								msgProv.ID,
								msgProv.BOType,
								msgProv.Name,
								msgProv.Enabled,
								msgProv.TypeID,
								msgProv.Created,
								msgProv.Url,
								msgProv.Username,
								msgProv.Password,
								msgProv.CallInterval,
								msgProv.CustomLong,
								msgProv.CustomString,
								msgProv.CallTimeout,
								msgProv.RouteLabel,
								msgProv.DefaultProvider,
								msgProv.IsStarted );
							arrBag.Add(bag);
					
						}
						else
						{
							m_nlog.Error("Provider was not of type MessageProvider");
						}
					}
				}
			}

			// then get the rest from the database
			ProviderReader reader = new ProviderReader();
			reader.LoadEnabled(false);
			
			foreach (LoadableType loadable in reader.LoadLoadableTypes)
			{
				using (TimedReaderWriterLock.ReaderLock(this.m_rwLockProvider, "ProviderManager.GetProviderInformation"))
				{
					if (m_listMessageProviders.Contains(loadable.InstanceID))
					{
						continue; // dont add instances already in allready existing list
					}
					else
					{
						Type t = this.m_GetType(loadable);
						if( t != null )
						{
							if( t.IsSubclassOf(typeof(SmsRouteProvider)) ||
								t.IsSubclassOf(typeof(EmailRouteProvider))
							)
							{
								// SmsRouteProvider and EmailRouteProvider have their own custom methods for returning information.
								continue;
							}

							ProviderBagReader bagReader = new ProviderBagReader();
							ProviderBag bag = bagReader.GetByInstanceID(loadable.InstanceID);
							if (bag != null)
							{
								arrBag.Add(bag);
							}
						}
					}
				}
			}//foreach
			
			return arrBag.ToArray();
		}

		private Type m_GetType( LoadableType lt )
		{
			Type t = null;
			try
			{
				System.Reflection.Assembly assembly = AssemblyLoader.GetAssemblyLoader().Load(lt.AssemblyName);
				t = assembly.GetType(lt.TypeName);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException("Error loading type information for loadable", ex);
			}

			return t;
		}

		public IEnumerable<ProviderBag> GetProviderTypes(ProviderKind t)
		{
			TypeCollection loadableCollection = new TypeCollection();
			loadableCollection.LoadByBaseType(typeof(MessageProvider));

			switch (t)
			{
				case ProviderKind.MessageProvider:
					// message providers of type .NET dll:
					foreach (LoadableType typeProvider in loadableCollection)
					{
						MessageProvider prov = Privitix.Reflection.TypeManager.Load(
							typeProvider, true
						) as MessageProvider;

						if (prov != null && !(prov is SmsRouteProvider) && !(prov is EmailRouteProvider))
						{
							ProviderBag bag = new ProviderBag
								(0, typeProvider.TypeName, null, false, typeProvider.ID, DateTime.MinValue, 
								null, null, null, 0, 0, null, 0, null, false, true);
							yield return bag;
						}
					}
					break;

				case ProviderKind.SmsProvider:
					foreach (LoadableType typeProvider in loadableCollection)
					{
						SmsRouteProvider prov = Privitix.Reflection.TypeManager.Load(
							typeProvider, true
						) as SmsRouteProvider;

						if (prov != null)
						{
							SmsRouteProviderBag bag = new SmsRouteProviderBag
								(new ProviderBag
									(0, typeProvider.TypeName, null, false, typeProvider.ID, DateTime.MinValue, 
									null, null, null, 0, 0, null, 0, null, false, true),
								0, null, null, MSISDN.Empty, prov.SupportsIncoming, null, prov.VirtualASCXFilePath);
							yield return bag;
						}
					}
					break;

				case ProviderKind.EmailProvider:
					foreach (LoadableType typeProvider in loadableCollection)
					{
						EmailRouteProvider prov = Privitix.Reflection.TypeManager.Load(
							typeProvider, true
						) as EmailRouteProvider;

						if (prov != null)
						{
							EmailRouteProviderBag bag = new EmailRouteProviderBag
								(new ProviderBag
									(0, typeProvider.TypeName, null, false, typeProvider.ID, DateTime.MinValue, 
									null, null, null, 0, 0, null, 0, null, false, true),
								0, null, null, null, null, 0, null, null, false, prov.VirtualASCXFilePath );
							yield return bag;
						}
					}
					break;
				default:
					break;
			}
		}
		
		protected static bool IsMessageSms(ProviderMessage msg)
		{
			return String.IsNullOrEmpty(msg.Transport) || String.Compare(msg.Transport, "sms", true, System.Globalization.CultureInfo.InvariantCulture) == 0;
		}

		/// <summary>
		/// Retrieves a list of SmsRouteProvider that are enabled
		/// </summary>
		/// <returns></returns>
		public List<SmsRouteProvider> GetSmsRouteProviderInformation()
		{
			return this.GetSmsRouteProviderInformation(true);
		}

		/// <summary>
		/// Retrieves a list of SmsRouteProvider that are enabled
		/// 
		/// If bOnlyEnabled is true, only enabled providers will be returned.
		/// </summary>
		public List<SmsRouteProvider> GetSmsRouteProviderInformation(bool bOnlyEnabled)
		{
			List<SmsRouteProvider> sms = new List<SmsRouteProvider>();

			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.GetSmsRouteProviderInformation"))
			{
				foreach(MessageProvider srp in m_listMessageProviders)
				{
					SmsRouteProvider smsProvider = srp as SmsRouteProvider;
					if (smsProvider != null)
					{
						sms.Add(smsProvider);
					}
				}
			}

			if (bOnlyEnabled == false)
			{
				ProviderReader reader = new ProviderReader();
				reader.LoadEnabled(false);
				foreach(LoadableType loadable in reader.LoadLoadableTypes )
				{
					if (!sms.Exists( 
						delegate(SmsRouteProvider srp){return srp.ID == loadable.InstanceID;}
						)
					)
					{
						Type t = this.m_GetType(loadable);
						if( t != null )
						{
							if( t.IsSubclassOf(typeof(SmsRouteProvider)) )
							{
								sms.Add(Privitix.Reflection.TypeManager.Load(
											loadable, true
							       		) as SmsRouteProvider);
							}
		
						}
					}
				}
			}
			sms.Sort(delegate(SmsRouteProvider a, SmsRouteProvider b) { return a.ExecutionOrder.CompareTo(b.ExecutionOrder); });
			return sms;
		}
		
		public MSISDN GetMatchingMSISDNForIncommingSMS(MSISDN fromNumber)
		{
			MSISDN result = MSISDN.Empty;

			if (!fromNumber.IsEmpty())
			{
				QueuedMessageProvider legacyProvider = this.GetActiveLegacySmsProvider();

				// Only use the route label mechanism when no legacy provider is
				// running. This is to preserve backwards compatability. Old deployments
				// will work in the same way as before even here.
				if (legacyProvider == null)
				{
					// Create a providermessage that can test against the SmsRouteProviders
					ProviderMessage msg = new ProviderMessage(fromNumber.Raw, "", DateTime.UtcNow, "sms");

					// Loop the enabled SmsRouteProviders in control and test them against
					// the message.
					foreach (SmsRouteProvider provider in this.GetSmsRouteProviderInformation())
					{
						// uninitialized msisdn cannot be compared and will cause
						// huge chaos in our validation code, plus invalid 
						// providers cannot be used for incomming sms reception
						if (provider.Enabled && provider.SupportsIncoming && 
							!provider.MSISDN.IsEmpty() && provider.IsMatchingItem(msg))
						{
							result = provider.MSISDN;
							break;
						}
					}
				}
				
			}

			// If we didn't found a valid one, try to use the default one instead.
			if (result.IsEmpty())
			{
				try
				{
					SmsProxy proxy = new SmsProxy();
					proxy.LoadSiteProxy();
					result = proxy.MSISDN;
				}
				catch (NotFoundException) { /* Silently ignore not found. */ }
			}
			return result;
		}

        /// <summary>
        /// Return a matching provider using the currently defined routing for the application.
        /// </summary>
        /// <param name="msg">The message to match agains.</param>
        /// <returns>The matching provider unless none could be found.</returns>
        /// <remarks>In the event of configuring an SmsRouteProvider, the set provider will be preferred because they are considered to be more "precise" then the old mechansim.</remarks>
        public QueuedMessageProvider GetMatchingSmsProvider(ProviderMessage msg)
        {
            QueuedMessageProvider result = null;
            
            // If the user has configured any legacy provider, use this always.
            result = this.GetActiveLegacySmsProvider();
            
            // No legacy provider configured, use sms transport routing instead.
            if (result == null)
            {
                // Locate a matching outgoing sms gateway.
                foreach (SmsRouteProvider gateway in this.GetSmsRouteProviderInformation())
                {
                    if (gateway.IsMatchingItem(msg))
                    {
                        result = gateway;
                        break;
                    }
                }
            }

            return result;
        }

        public QueuedMessageProvider GetActiveLegacySmsProvider()
        {
            QueuedMessageProvider result = null;
            foreach (MessageProvider provider in m_listMessageProviders)
            {
                QueuedMessageProvider queue = provider as QueuedMessageProvider;
                if (queue != null && !(queue is SmsRouteProvider))
                {
                    if (queue.IsStarted && queue.DefaultProvider)
                    {
                        result = queue;
                        break;
                    }
                }
            }
            return result;
        }
		
		/// <summary>
		/// Determines if an sms provider is currently configured.
		/// 
		/// This means if the user has configured a started QueuedProvider matching 
		/// the earlier design or if an newly introduced SmsRouteProvider is configured
		/// and enabled.
		/// 
		/// This is used to conditionally enable the sms provider configuration in gui.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// Since this only affects the gui code, it could probably be safely removed
		/// when the old mechanism is, but then again it could be useful.
		/// </remarks>
		public bool IsSmsProviderConfigured()
		{
			foreach (MessageProvider provider in m_listMessageProviders)
			{
				if (provider is QueuedMessageProvider && !(provider is SmsRouteProvider))
				{
					if (provider.IsStarted && provider.DefaultProvider)
						return true;
				}

				if (provider is SmsRouteProvider)
				{
					if (provider.Enabled)
						return true;
				}

			}
			return false;
		}

		protected static bool IsMessageEmail(ProviderMessage msg)
		{
			if (msg != null)
			{
				return String.IsNullOrEmpty(msg.Transport) || String.Compare(msg.Transport, "email", true, System.Globalization.CultureInfo.InvariantCulture) == 0;
			}
			return false;
		}
		
		public static bool IsEmailConfigured()
		{
			ProviderReader reader = new ProviderReader();
			reader.LoadEnabled(false);

			IEnumerable<EmailRouteProvider> emailProviders = reader.GetInstancesOf<EmailRouteProvider>();
			foreach (EmailRouteProvider provider in emailProviders)
			{
				if( provider.Enabled ) return true;
			}
			return false;
		}

		/// <summary>
		/// Retrieves a list of EmailRouteProviders that are enabled.
		/// </summary>
		/// <returns></returns>
		public List<EmailRouteProvider> GetEmailRouteProviderInformation()
		{
			return this.GetEmailRouteProviderInformation(true);
		}

		/// <summary>
		/// Retrieves a list of EmailRouteProvider that are enabled
		/// 
		/// If bOnlyEnabled is true, only enabled providers will be returned.
		/// </summary>
		public List<EmailRouteProvider> GetEmailRouteProviderInformation(bool bOnlyEnabled)
		{
			List<EmailRouteProvider> emailprovider = new List<EmailRouteProvider>();

			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.GetEmailRouteProviderInformation"))
			{
				foreach(MessageProvider emp in m_listMessageProviders)
				{
					EmailRouteProvider emailProvider = emp as EmailRouteProvider;
					if (emailProvider != null)
					{
						emailprovider.Add(emailProvider);
					}
				}
			}

			if (bOnlyEnabled == false)
			{
				ProviderReader reader = new ProviderReader();
				reader.LoadEnabled(false);
				foreach(LoadableType loadable in reader.LoadLoadableTypes )
				{
					if (!emailprovider.Exists( 
						delegate(EmailRouteProvider emp){return emp.ID == loadable.InstanceID;}
						)
					)
					{
						Type t = this.m_GetType(loadable);
						if( t != null )
						{
							if( t.IsSubclassOf(typeof(EmailRouteProvider)) )
							{
								emailprovider.Add(Privitix.Reflection.TypeManager.Load(
											loadable, true
							       		) as EmailRouteProvider);
							}
		
						}
					}
				}
			}
			emailprovider.Sort(delegate(EmailRouteProvider a, EmailRouteProvider b) { return a.ExecutionOrder.CompareTo(b.ExecutionOrder); });
			return emailprovider;
		}
		
        /// <summary>
        /// Return a matching provider using the currently defined routing for the application.
        /// </summary>
        /// <param name="msg">The message to match agains.</param>
        /// <returns>The matching provider unless none could be found.</returns>
        public EmailRouteProvider GetMatchingEmailProvider(ProviderMessage msg)
        {
            EmailRouteProvider result = null;
        
    		// Locate a matching outgoing email gateway.
			foreach (EmailRouteProvider gateway in this.GetEmailRouteProviderInformation())
			{
				if (gateway.IsMatchingItem(msg))
				{
					result = gateway;
					break;
				}
			}

            return result;
        }
		
		/// <summary>
		/// Register a message provider.
		/// </summary>
		/// <param name="iProviderID">ID that identifies the provider.</param>
		public virtual bool RegisterProvider(int iProviderID)
		{
			bool bRetValue = true;

			// if allready in collection - return
			bool bAlreadyInList = false;
			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.RegisterProvider(int)"))
			{
				if (m_listMessageProviders.Contains(iProviderID))
				{
					bAlreadyInList = true;
				}
			}
			if(!bAlreadyInList)
			{
				ProviderReader reader = new ProviderReader();
				LoadableType? provider = reader.GetLoadableType(iProviderID); // may throw ConnectionException
				
				if (provider.HasValue)
				{
					MessageProvider typedProvider = (MessageProvider)TypeManager.Load(provider.Value);
					if (RegisterProvider(typedProvider))
					{
						typedProvider.Enabled = true;
						typedProvider.Update();
					}
					else
					{
						throw new CouldNotStartException("Provider could not be started");
					}
				}
				else
				{
					throw new NotFoundException("Provider not found in database");
				}
			}
			return bRetValue;
		}

		/// <summary>
		/// Register a message provider.
		/// </summary>
		/// <param name="provider">MessageProvider instance.</param>
		public virtual bool RegisterProvider(MessageProvider provider)
		{
			bool bRetValue = true;

			try
			{
				using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.RegisterProvider(MessageProvider)"))
				{
					if (!m_listMessageProviders.Contains(provider.ID))
					{
						m_listMessageProviders.Add(provider);
						provider.MessageReceived += new MessageProvider.MessageReceivedHandler(provider_MessageReceived);
						provider.Start();
						m_nlog.Info("Managed provider started: {0}", provider);
					}
				}
			}
			catch (Exception ex)
			{
				m_nlog.Error("Error starting Provider = {0}", provider);
				m_nlog.ErrorException(ex.Message, ex);
				bRetValue = false;
			}

			return bRetValue;
		}

		/// <summary>
		/// Unregister a message provider.
		/// </summary>
		/// <param name="iProviderID">ID that identifies the provider.</param>
		public bool UnregisterProvider(int iProviderID)
		{
			bool bRetValue = false;

			MessageProvider provider = null;
			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "ProviderManager.UnregisterProvider(int)"))
			{
				if (m_listMessageProviders.Contains(iProviderID))
				{
					int iIdx = m_listMessageProviders.IndexOf(iProviderID);
					provider = m_listMessageProviders[iIdx] as MessageProvider;
				}
				else
				{
					//provider not found in collection
					//this is not a problem...
				}
			}
			
			if (provider != null)
			{
				UnregisterProvider(provider);
				provider.Enabled = false;
				provider.Update();
				bRetValue = true;
			}
			
			return bRetValue;
		}


		/// <summary>
		/// Unregister a message provider.
		/// </summary>
		/// <param name="provider">Instance of MessageProvider.</param>
		public virtual bool UnregisterProvider(MessageProvider provider)
		{
			bool bRetValue = false;

			try 
			{
				using (TimedReaderWriterLock.WriterLock(m_rwLockProvider, "ProviderManager.UnregisterProvider(MessageProvider)"))
				{
					provider.MessageReceived -= new MessageProvider.MessageReceivedHandler(provider_MessageReceived);
					provider.Stop();

					// always remove from list
					m_listMessageProviders.Remove(provider);
					bRetValue = true;
				}
			} 
			catch(Exception ex)
			{
				m_nlog.ErrorException(string.Format("Error stopping Provider = {0}", provider), ex);
			}

			return bRetValue;
		}
		
		/// <summary>
		/// Updates a provider.
		/// </summary>
		/// <param name="providerBag">ProviderBag that contains provider information.</param>
		public virtual void UpdateProvider(ProviderBag providerBag)
		{
			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "GateApplication.UpdateProvider"))
			{
				// Check if provider "exists" in collection of started providers
				if (m_listMessageProviders.Contains(providerBag.ID))
				{
					throw new InvalidOperationException("Cannot update enabled provider. Please disable provider first");
				}
			}

			MessageProvider providerToUpdate = null;
			ProviderReader reader = new ProviderReader();
			LoadableType? provType = reader.GetLoadableType(providerBag.ID);
			if(!provType.HasValue)
			{
				// Get all provider types and see if myBag.TypeID is
				// a loadable type.
				TypeCollection provColl = new TypeCollection();
				provColl.LoadByBaseType( typeof( Privitix.Message.MessageProvider ) );
				foreach( LoadableType prov in provColl )
				{
					if( prov.ID == providerBag.TypeID )
					{
						providerToUpdate = Privitix.Reflection.TypeManager.Load( prov, true ) as MessageProvider;
						break;
					}
				}
			}
			else
			{
				providerToUpdate = (MessageProvider)TypeManager.Load(provType.Value);
			}

			// If correct provider was found perform update
			if (providerToUpdate != null)
			{
				providerToUpdate.Name = providerBag.Name;
				providerToUpdate.Enabled = providerBag.Enabled;
				providerToUpdate.Url = providerBag.Url;
				providerToUpdate.Username = providerBag.Username;
				if( providerBag.Password != null )
				{
					providerToUpdate.Password = providerBag.Password;
				}
				providerToUpdate.CallInterval = providerBag.CallInterval;
				providerToUpdate.CustomLong = providerBag.CustomLong;
				providerToUpdate.CustomString = providerBag.CustomString;
				providerToUpdate.CallTimeout = providerBag.Timeout;
				providerToUpdate.RouteLabel = providerBag.RouteLabel == null ? providerToUpdate.RouteLabel : providerBag.RouteLabel;
				providerToUpdate.DefaultProvider = providerBag.DefaultProvider;
				
				if (providerBag is SmsRouteProviderBag && providerToUpdate is SmsRouteProvider)
				{
					SmsRouteProviderBag bag = (SmsRouteProviderBag) providerBag;
					SmsRouteProvider provider = (SmsRouteProvider) providerToUpdate;

					// If the bag has been created through the wizard, we currently have 
					// 	no executionorder specified as we don't let the user choose.
					// 	Instead the ExecutionOrder will beined when we create the bag.
					if (bag.ExecutionOrder != Int32.MinValue) // SmsRouteWizard creates bag without execution order.
					{
						provider.ExecutionOrder = bag.ExecutionOrder;
					}

        			provider.SetApplicationTags(bag.ApplicationTags);
        			provider.SetPhoneNumbers(bag.PhoneNumbers);
					provider.MSISDN = bag.MSISDN;
				}
				else if (providerBag is EmailRouteProviderBag && providerToUpdate is EmailRouteProvider)
				{
					EmailRouteProviderBag bag = (EmailRouteProviderBag) providerBag;
					EmailRouteProvider provider = (EmailRouteProvider) providerToUpdate;

					// If the bag has been created through the wizard, we currently have 
					// 	no executionorder specified as we don't let the user choose.
					// 	Instead the ExecutionOrder will be defined when we create the bag.
					if (bag.ID <= 0) // EmailRouteWizard creates bag without execution order.
					{
						List<EmailRouteProvider> listEmails = this.GetEmailRouteProviderInformation(false);
						if (listEmails.Count > 0)
						{
							provider.ExecutionOrder = listEmails[listEmails.Count-1].ExecutionOrder + 1;
						}
						else
						{
							provider.ExecutionOrder = 1;
						}
					}

					provider.SetApplicationTags(bag.ApplicationTags);
					provider.SetEmailAddressPatterns(bag.EmailAddressPatterns);
					provider.SmtpSender = bag.SmtpSender;
					provider.SmtpHostname = bag.SmtpHostname;
					provider.SmtpPortNumber = bag.SmtpPortNumber;
					provider.SmtpUsername = bag.SmtpUsername;
					provider.SmtpPassword = bag.SmtpPassword;
					provider.SmtpSslEnabled  = bag.SmtpSslEnabled;
				}

				providerToUpdate.Update();
				providerBag.SetID(providerToUpdate.ID);
			}
			else
			{
				throw new GateCmdException("Could not update message provider. It was not found in the database and a new type could not be instantiated.");
			}
		
		}

		/// <summary>
		/// Deletes a provider.
		/// </summary>
		/// <param name="iProviderID">Provider id to delete.</param>
		public virtual void DeleteProvider(int iProviderID)
		{
			using (TimedReaderWriterLock.ReaderLock(m_rwLockProvider, "GateApplication.DeleteProvider"))
			{
				// Check if provider "exists" in collection of started providers
				if (m_listMessageProviders.Contains(iProviderID))
				{
					throw new InvalidOperationException("Cannot delete enabled provider. Please disable provider first.");
				}
			}

			MessageProvider providerToDelete = null;
			ProviderReader reader = new ProviderReader();
			LoadableType? provType = reader.GetLoadableType(iProviderID);
			if(provType.HasValue)
			{
				providerToDelete = (MessageProvider)TypeManager.Load(provType.Value);
				
				if (providerToDelete.Enabled)
				{
					throw new InvalidOperationException("Cannot delete enabled provider. Please disable provider first.");
				}

				providerToDelete.Remove();
				providerToDelete.Update();
			}
			else
			{
				// We failed to find the loadable ..
				throw new GateCmdException("Could not delete message provider (ID=" + iProviderID + ") because it was not found in the database.");
			}
		}
	}
}
