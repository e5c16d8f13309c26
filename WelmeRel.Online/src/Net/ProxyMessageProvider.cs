using System;
using System.Collections.Generic;
using System.Threading;

using NLog;

using Privitix;
using Privitix.Message;
using Privitix.Message.Sms;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Threading;

using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Sms;


namespace WelmeRel.Online.Net
{
	[LoadableAttribute(Installable = true, Description = "Handles proxy messages from e.g. WelmeRel SMS Proxy")]
	public class ProxyMessageProvider : SmsRouteProvider
	{
		private Logger m_nlog = LogManager.GetCurrentClassLogger();

		private NmeaConnection m_connProxy = null;
		private MessageQueue m_queueOutgoing = null;
		private MessageQueue m_queueIncoming = null;
		private object m_oLock = new object();
		private AutoResetEvent m_evSmsSent = new AutoResetEvent(false);
		private FRERR m_errClientProxy = null;

		private const int MAX_SMS_RESEND = 3;
		private const int SMS_SEND_TIMEOUT = 90000;	/* 90 sec */

		protected override void DoStart()
		{
			// Without an owner there is no outgoing queue yet. RegisterOutgoingProxy creates it
			// later, when a proxy connects.
			if (OwnerID > 0)
			{
				using (TimedLock.Lock(m_oLock, "DoStart-CreateQueue"))
				{
					m_queueOutgoing = new MessageQueue(this, true, false, this);
					RegisterOutgoingQueue(m_queueOutgoing);
				}
			}
		}

		protected override void DoStop()
		{
			base.DoStop();

			m_nlog.Info("Stopped");
		}


		#region MessageFromProvder / ToProvider

		public virtual void ReceiveMessageFromProxy(NmeaConnection connProxy, ProxyMessage proxyMessage)
		{
			try
			{
				// Throws AuthorizationException when the connection's user is not the owner or the
				// provider is disabled. Nothing is queued in that case.
				this.m_Authorize(connProxy);

				// The incoming queue is created lazily on the first authorized message. This check
				// is not done under m_oLock.
				if (m_queueIncoming == null)
				{
					m_queueIncoming = new MessageQueue(this, false, true, this);
					SetIncomingQueue(m_queueIncoming);
				}

				string strTel = proxyMessage.ClientAddress;
				
				// clean +?countrycode from incoming msg. The pattern can sometime become <plus-sign, '0', country-code, ... etc.
				if (strTel.Substring(0,1) != "+")
				{
					strTel = strTel.TrimStart(new char[] {'0'});
					DeviceReader deviceReader = new DeviceReader();
					bool foundDev = false;
					foreach (DeviceBag dev in deviceReader.GetByQuery(strTel))
					{
						string devMsisdn = dev.MSISDN.Raw;
						if (!string.IsNullOrEmpty(devMsisdn))
						{
							// The strict length check means an exact match of equal length is not
							// taken as a suffix hit. Such a number falls through and gets a plus
							// added.
							if((strTel.Length < devMsisdn.Length) && (strTel == devMsisdn.Substring(devMsisdn.Length-strTel.Length)))
							{
								strTel = devMsisdn;
								foundDev = true;
								break;
							}
						}
					}
					
					// When no device matches, the number is assumed to be international already
					// and is only prefixed with a plus.
					if(!foundDev)
					{
		 				strTel = "+" + strTel;
					}
				}
				
				SmsMessage msgServer = new SmsMessage(proxyMessage.ToByteArray(), MSISDN.Parse(strTel), proxyMessage.TimestampClient);

				this.OnMessageReceived(msgServer);


			}
			catch (Exception)
			{
				throw;
			}
		}

		public virtual void ReceiveResponseFromProxy(NmeaConnection connProxy, ProxyMessageRet msgRet)
		{
			using (TimedLock.Lock(m_oLock, "ReceiveResponseFromProxy"))
			{
				// Replies from any connection other than the registered proxy are ignored. This
				// keeps a stale connection from waking a pending send.
				if (m_connProxy == connProxy)
				{
					// The error is stored before the event is set, so SendOutgoing reads this
					// reply's result once WaitOne returns.
					m_errClientProxy = msgRet.FRERR;
					m_evSmsSent.Set();
				}
			}
		}

		public virtual void RegisterOutgoingProxy(NmeaConnection connSource)
		{
			using (TimedLock.Lock(m_oLock, "RegisterOutgoingProxy"))
			{
				m_Authorize(connSource);

				// A newly registered connection replaces any previous proxy. Only one proxy is
				// active at a time.
				m_connProxy = connSource;

				if (m_queueOutgoing == null)
				{
					m_queueOutgoing = new MessageQueue(this, true, false, this);
					RegisterOutgoingQueue(m_queueOutgoing);
				}
			}
		}

		#endregion


		#region GetProxy

		private bool m_HasActiveProxy()
		{
			// The lock is re-entrant, so m_TryGetProxy can call this while already holding
			// m_oLock.
			using (TimedLock.Lock(m_oLock, "m_hasActiveProxy"))
			{
				if (m_connProxy != null)
				{
					if (m_connProxy.IsDisposed() == false)
					{
						return true;
					}
					else
					{
						// A disposed connection is dropped here, so later checks report offline
						// without touching it again.
						m_connProxy = null;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// If proxy is not available, then 'proxy' is null and 'false' is returned.
		/// </summary>
		/// <param name="proxy"></param>
		/// <returns></returns>
		private bool m_TryGetProxy(out NmeaConnection proxy)
		{
			proxy = null;

			using (TimedLock.Lock(m_oLock, "m_TryGetProxy"))
			{
				if (m_HasActiveProxy())
				{
					proxy = m_connProxy;
				}
			}

			return proxy != null;
		}

		#endregion


		#region AUTHORIZE


		private void m_Authorize(NmeaConnection connSource)
		{
			if (connSource.GateUser.ID != OwnerID)
			{
				throw new AuthorizationException("User is not assigned to this SMS Proxy.");
			}

			if (Enabled == false)
			{
				throw new AuthorizationException("ProxyMessageProvider is not enabled. ID=" + ID +
					((Name != null) ? ", Name=" + Name : ""));
			}
		}

		#endregion


		#region Install / Upgrade

		public override void Install(LoadableType typeInfo)
		{

		}

		public override void Upgrade(LoadableType typeInfo)
		{
			base.Upgrade(typeInfo);

			// Moves the owner and MSISDN from the old site proxy onto the provider with the lowest
			// ExecutionOrder. Only one provider receives them.
			if (new Version(typeInfo.OldVersion) < MigrationVersionNumber)
			{

				#region Link the old provider to the sms proxy if it exists

				/*
				 * Pick the smsproxy, which was the lowest execution order value in the
				 * old version.
				 */
				
				ProviderReader reader = new ProviderReader();
				reader.LoadEnabled(false);
				List<ProxyMessageProvider> list = new List<ProxyMessageProvider>();

				foreach (MessageProvider prov in reader.LoadableInstances)
				{
					if (prov is ProxyMessageProvider)
					{
						list.Add((ProxyMessageProvider)prov);
					}
				}

				list.Sort(delegate(ProxyMessageProvider a, ProxyMessageProvider b) {
					return a.ExecutionOrder.CompareTo(b.ExecutionOrder);
				});

				if (list.Count > 0)
				{
					bool foundSiteProxy = false;
					SmsProxy proxy = new SmsProxy();
					try
					{
						proxy.LoadSiteProxy();
						foundSiteProxy = true;
					}
					catch (NotFoundException)
					{

					}

					if (foundSiteProxy == true)
					{
						/* We found old sms proxy and one new. Update existing with previous information. */
						ProxyMessageProvider provider = list[0];
						provider.OwnerID = proxy.OwnerID;
						provider.MSISDN = proxy.MSISDN;
						provider.Update();
					}
				}

				#endregion
			}
			


			/* ProxyMessageProvider had a bug in 4.0.0.2321 where it didn't set the MSISDN property
			 * which meant that the outgoing message didn't know which number to send the messages
			 * from.
			 * 
			 * Search the ProxyMessageProviders after one that sends from number, which is null or
			 * empty, and only has one number in PhoneNumbers, where the phone number is also the
			 * MSISDN number for the owner.
			 */

			Version ver = new Version(typeInfo.OldVersion);

			// This repair applies only to versions from the migration version up to 4.0.0.2321,
			// and only on the MySQL connector.
			if (ver >= MigrationVersionNumber && ver <= new Version("4.0.0.2321"))
			{
				if (System.Configuration.ConfigurationManager.AppSettings["DbConnector"] == "Privitix.MySQL.MySQLConnector")
				{
					MSISDN proxyMsisdn = MSISDN.Empty;
					SmsProxy proxyOwner = new SmsProxy();
					try
					{
						proxyOwner.LoadSiteProxy();
						proxyMsisdn = proxyOwner.MSISDN;
					}
					catch (NotFoundException)
					{
					}

					/* We need to find providers with empty MSISDN but which has one number in PhoneNumbers,
						* where it's that owner's MSISDN) */
					if (proxyMsisdn.IsEmpty() == false)
					{
						ProviderReader reader = new ProviderReader();
						reader.LoadEnabled(false);
						List<ProxyMessageProvider> specialProviders = new List<ProxyMessageProvider>();

						foreach (MessageProvider prov in reader.LoadableInstances)
						{
							if (prov is ProxyMessageProvider)
							{
								ProxyMessageProvider proxy = (ProxyMessageProvider)prov;
								
								// Matches providers that stored the owner's number only in
								// PhoneNumbers. The number is moved into MSISDN and PhoneNumbers
								// is cleared.
								if (proxy.MSISDN.IsEmpty() && proxy.PhoneNumbers.Count == 1 &&
										proxy.PhoneNumbers[0] == proxyMsisdn.Raw)
								{
									proxy.MSISDN = proxyMsisdn;
									proxy.SetPhoneNumbers(null);
									proxy.Update();
								}
							}
						}

					}
				}
			}

			/* ProxyMessageProvider 4.0.0.2392 has a bug where it allows empty owner in database.
			 * We need to delete these proxies on upgrade. */

			if (new Version(typeInfo.OldVersion) < new Version("4.0.0.2392"))
			{
				ProviderReader reader = new ProviderReader();
				reader.LoadEnabled(false);

				foreach (MessageProvider prov in reader.LoadableInstances)
				{
					if (prov is ProxyMessageProvider)
					{
						ProxyMessageProvider proxy = (ProxyMessageProvider)prov;

						// Providers without an owner are removed. Update then also removes the
						// owner user, if an old owner ID was recorded.
						if (proxy.OwnerID <= 0)
						{
							proxy.Remove();
							proxy.Update();
						}
					}
				}
			}

		}

		#endregion


		#region MessageListener

		/// <summary>
		/// Delivery of an outgoing message through the proxy.
		/// </summary>
		protected override bool SendOutgoing(ProviderMessage msg)
		{
			bool bSuccess = false;

			NmeaConnection proxy = null;

			// A null message returns false without throwing.
			if (msg == null)
			{
				m_nlog.Error("Excepted message to be ProviderMessage");
			}
			else if (m_TryGetProxy(out proxy))
			{
				// A client timestamp of MinValue means it was not set, so the queue time is used
				// instead.
				DateTime timestamp = msg.TimestampClient;
				if (timestamp == DateTime.MinValue)
				{
					timestamp = msg.TimestampQueued;
				}

				ProxyMessageCmdBuilder cmdCmd = new ProxyMessageCmdBuilder(
					msg.ClientAddress, msg.Message, timestamp, msg.Transport);

				m_nlog.Info("Try Outgoing... - {0}", msg);
				// A reply left over from an earlier, timed-out send must not satisfy this wait.
				m_evSmsSent.Reset();
				// This returns without waiting. The result arrives through
				// ReceiveResponseFromProxy, which sets m_evSmsSent.
				proxy.WelmeRelToProtocol(cmdCmd); // Fire & Forget

				// A timeout throws instead of returning false, so the queue handles it as a failed
				// attempt. The event is reset before each send, so a late reply is discarded.
				if (m_evSmsSent.WaitOne(SMS_SEND_TIMEOUT, false) == false)
				{
					/* Sms sending time-out. Send message failure. */
					/* FAILURE */
					throw new System.TimeoutException("Timeout when sending SMS to proxy");
				}

				/* Check SMS error returned from SMS proxy */
				if (m_errClientProxy != null)
				{
					// A NoRights error is fatal, so the message is not retried. Every other proxy
					// error is retryable.
					if (m_errClientProxy.Code == FRERR.NoRights)
					{
						throw new QueueFatalError(m_errClientProxy.Message);
					}
					else
					{
						throw new QueueException(m_errClientProxy.Message);
					}
				}
				else
				{
					m_nlog.Info("Outgoing Message Sent - {0}", msg);
					bSuccess = true;
				}
			}

			return bSuccess;
		}

		public override bool IsOnline(Queue queue)
		{
			bool bOnline = false;

			if (queue != null)
			{
				// Outgoing is online only while a live proxy connection exists. Incoming uses the
				// base rule.
				if (queue.Outgoing)
				{
					bOnline = this.m_HasActiveProxy();
				}
				else
				{
					bOnline = base.IsOnline(queue);
				}
			}

			return bOnline;
		}

		#endregion


		#region Properties

		/// <summary>
		/// ID of the owner of the SMS Proxy. This user must be activated.
		/// ONLY WORKS WITH SMSPROXY !!
		/// </summary>
		public int OwnerID
		{
			// OwnerID is stored in CustomLong. The public CustomLong setter ignores writes, so
			// only this private setter can change the owner.
			get { return (int)CustomLong; }
			private set { base.CustomLong = value; }
		}

		public override long CustomLong
		{
			get { return base.CustomLong; }
			set { /* Not supported. Use OwnerID instead. */ }
		}

		private User m_user;

		public override string Username
		{
			get
			{
				m_LoadUser();
				return m_user.Username;
			}
			set
			{
				m_LoadUser();

				this.m_bUserDirty = true;
				m_user.Username = value;
			}
		}

		public override string Password
		{
			get
			{
				// The password can never be read back. HasPassword reports whether a hash exists.
				return null;
			}
			set
			{
				// A null password leaves the stored credentials unchanged.
				if (value != null)
				{
					m_LoadUser();

					this.m_bUserDirty = true;
					m_user.Password = value;
				}
			}
		}

		public bool HasPassword
		{
			get
			{
				m_LoadUser();
				return !string.IsNullOrEmpty(m_user.Credentials.PasswordHash);
			}
		}

		private int m_iOldOwnerID = 0;
		
		private bool m_bUserDirty = false;

		private void m_LoadUser()
		{
			if (m_user == null)
			{
				// When there is no owner, this creates an unsaved user. Update saves it and takes
				// its new ID as OwnerID.
				m_user = new User();
				if (this.OwnerID > 0)
				{
					m_user.LoadByID(OwnerID);
				}
			}
		}

		#endregion


		#region BOBase implementation

		public override void Remove()
		{
			// The owner ID is captured before removal, so Update can still delete the owner user
			// afterwards.
			m_iOldOwnerID = OwnerID;

			base.Remove();
		}

		public override void Update()
		{
			// The user change and the provider change commit together or not at all.
			using (AutoTransaction transac = new AutoTransaction())
			{
				if (this.IsMarkedForRemoval)
				{
					/* Remove owner user if assigned */
					if (m_iOldOwnerID > 0)
					{
						m_user = new User();
						m_user.LoadByID(m_iOldOwnerID);
						m_user.Remove();
						m_user.Update();
					}
				}
				else
				{
					// A user with owner 0 is created only when credentials were set. Otherwise an
					// ownerless provider creates no user.
					if (OwnerID > 0 || (OwnerID == 0 && m_bUserDirty))
					{
						/* Only remember new User if Credentials has changed, if DAO is non-persistant
						 * it will remember this last cached value. */
						this.m_LoadUser();
						// The owner user's activation follows the provider's Enabled flag.
						m_user.IsActivated = this.Enabled;
						m_user.Update();
						this.OwnerID = m_user.ID;
					}
				}

				base.Update();

				transac.Commit();
			}
		}

		#endregion


		#region IProvider implementation

		public override string VirtualASCXFilePath
		{
			get
			{
				return "~/WebControls/Providers/Controls/ProxyMessageProviderControl.ascx";
			}
		}


		public override bool SupportsIncoming
		{
			get
			{
				return true;
			}
		}


		#endregion


		protected override string ProviderDir
		{
			get
			{
				return string.Empty;
			}
		}
	}
}
