/*
 * Serves one client's push channel over HTTP. An open request binds the listener context as the
 * output, while subscribe and unsubscribe requests queue subscription changes. Publishers raise
 * onNewMessages, which fills a message queue. doProcessQueue then schedules a thread-pool pass
 * that runs queued commands, filters messages by subscription and route, batches them into a
 * Packet and hands it to the subclass's PacketToClient. A lost client only hibernates the
 * connection, and its queued messages wait until Restart supplies a new context; Dispose detaches
 * everything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Privitix.Collections;
using Privitix.DAO;
using Privitix.Functional;
using Privitix.Serialization;
using Privitix.Directory;
using Privitix.Threading;
using NLog;
using Privitix.Profiling;

namespace WelmeRel.Online.Net.Http.Push
{
	public abstract class HttpPushConnection : PushConnection
	{
		/// <summary>
		/// Shared filter used when a subscribe request carries no message ID above zero.
		/// </summary>
		private readonly static NOPFilter m_NOPFilter = new NOPFilter();

		private String m_strSessionID = null;

		private static readonly Privitix.DAO.DAOCrypto crypto = new DAOCrypto();

		/// <summary>
		/// Running total of sent messages, raised by each packet's count in processMessages.
		/// </summary>
		public long _iMessageCount = 0;

        public int _iLastPacetSize = 0;

		/// <summary>
		/// Ticks (100 ns units) between the previous activity timestamp and the latest send.
		/// </summary>
		public long _iLastProcessTime = 0; 

		/// <summary>
		/// Duration in milliseconds of the last processQueue pass.
		/// </summary>
		public double _processTime = 0;

		/// <summary>
		/// Number of processQueue passes currently running, changed only through Interlocked.
		/// </summary>
		public int _iActiveThreads = 0; 

		private bool m_bStarted = false;

		private bool m_bIsDisposed = false;

		private object m_oTearDownLock = new object();

		/// <summary>
		/// Scheduling flag: 0 when no pass is pending, 1 once doProcessQueue has queued one. It is
		/// cleared at the end of a pass and in Hibernate.
		/// </summary>
		private int m_iThreadWaitingCount = 0;

		private int m_iApplicationID = 0;

		private Privitix.Directory.Session m_session = null;

		/// <summary>
		/// Guards m_lstPublishers, which command actions and Dispose both change.
		/// </summary>
		private object m_oPublisherLock = new Object();

		/// <summary>
		/// Publishers that onNewMessages is attached to, one entry each, so the handler is attached
		/// once and can be detached in Dispose.
		/// </summary>
		private List<MessagePublisher> m_lstPublishers;

		private HttpListenerContext m_context = null;

		/// <summary>
		/// Messages waiting for filtering; it is kept across Hibernate, so messages published while
		/// the client is away are sent after Restart.
		/// </summary>
		private Privitix.Collections.BlockingQueue<QueueItem> m_messageBus = new Privitix.Collections.BlockingQueue<QueueItem>();

		/// <summary>
		/// ID of the last packet sent; the next packet is numbered one higher.
		/// </summary>
		private long m_lLastSentID = 0;

		private long m_lLastActivityTicks = 0;

		private Stream m_stream = null;

		/// <summary>
		/// Cleared by Hibernate; IsValid needs it, so no pass sends until setup runs again.
		/// </summary>
		private bool m_bContextReady = false;

		private Subscriptions m_subscriptions;

		private GenericHttpListenerBase m_listener;

		private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Seeded with the seconds elapsed since a fixed UTC moment and incremented per connection,
		/// so IDs are unique within the process.
		/// </summary>
		private static long m_lIDSeed = (long)(DateTime.UtcNow - new DateTime(2015, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;

		/// <summary>
		/// Subscription changes that the queue worker runs before filtering messages.
		/// </summary>
		private Privitix.Collections.BlockingQueue<Privitix.Functional.Action> m_commandQueue = new Privitix.Collections.BlockingQueue<Privitix.Functional.Action>();

		private String m_strConnID;

		/// <summary>
		/// Batch being filled; Packet.Empty when no batch is in progress.
		/// </summary>
		private Packet _packet = Packet.Empty;

		public HttpPushConnection(HttpListenerContext context)
		{
			// A missing or unparsable aid rejects the connection; the parsed value is the
			// application that Login authenticates against.
			if (!TryGetApplicationID(context, out m_iApplicationID))
				throw new ArgumentException("Missing ApplicatonID in query string");

			m_strSessionID = GetSessionID(context);

			m_lLastActivityTicks = System.DateTime.UtcNow.Ticks;
			m_lstPublishers = new List<MessagePublisher>();
			m_subscriptions = new Subscriptions(this);

			// PushConnection equality and hash code rely on this ID.
			m_strConnID = Interlocked.Increment(ref m_lIDSeed).ToString();

			setup(context);
		}

		/// <summary>
		/// Binds a request as the output channel; the constructor uses it, and so does Restart
		/// after Hibernate.
		/// </summary>
		private void setup(HttpListenerContext context)
		{
			m_context = context;
			m_stream = CreateStream(context);
			m_bContextReady = true;
		}

		/// <summary>
		/// Subclasses may wrap the stream; the base writes straight into the response body.
		/// </summary>
		protected virtual Stream CreateStream(HttpListenerContext context)
		{
			return context.Response.OutputStream;
		}

		/// <summary>
		/// Writes one whole body with its length set, then always hibernates, so the current
		/// request is used up and the next send needs a Restart.
		/// </summary>
		protected void AtomicWriteAndClose(byte[] data)
		{
			try
			{
				Context.Response.ContentLength64 = data.Length;

				OutputStream.Write(data, 0, data.Length);
			}
			finally
			{
				Hibernate();
			}
		}

		public void Start()
		{
			// Runs once per connection; if Login throws, m_bStarted stays false and a later open
			// request tries again.
			if (!m_bStarted)
			{
				ProfilerManager.Profile("Push", "Start");
				
				Login();

				DoStart();

				m_bStarted = true;
			}
		}

		protected virtual void DoStart()
		{			
		}

		/// <exception cref="AuthenticationException">SessionID does not match</exception>
		public void Restart(HttpListenerContext context)
		{
			ProfilerManager.Profile("Push", "Restart");

			// Case-insensitive match of the stored sid against the request's sid, so another
			// session cannot pick up this connection's queue.
			if (string.Compare(m_strSessionID, context.Request.QueryString["sid"], StringComparison.InvariantCultureIgnoreCase) != 0)
				throw new AuthenticationException("SessionID does not match");

			setup(context);

			DoRestart();

			// Messages queued while hibernated are flushed into the new context at once.
			if (m_messageBus.Count > 0)
				doProcessQueue();
		}

		protected virtual void DoRestart()
		{
		}

		/// <exception cref="SessionDoesNotExistException"></exception>
		/// <exception cref="SessionExpiredException"></exception>
		/// <exception cref="System.IO.IOException"></exception>
		/// <exception cref="AuthenticationException"></exception>
		/// <exception cref="DAOException"></exception>
		public void Login(HttpListenerContext request = null)
		{
			// -1 stands for "no session ID"; otherwise the encrypted sid is decrypted to its key.
			int iSessionKey = -1;

			if (!String.IsNullOrEmpty(m_strSessionID))
				iSessionKey = crypto.DecryptSessionID(m_strSessionID);

			ProfilerManager.Profile("Push", "Login");

			String strIP = string.Empty;

			// A hibernated connection has no stored context; the address then comes from the request.
			HttpListenerContext context = m_context ?? request;

			if (context != null && context.Request.RemoteEndPoint != null)
				strIP = context.Request.RemoteEndPoint.Address.ToString();

			// Replaces the session whose user and application IDs accept checks routes against.
			m_session = new Privitix.Directory.AuthenticationManager().Authenticate(iSessionKey, strIP, m_iApplicationID);
		}

		public int BufferCount { get { return m_messageBus.Count; } }

		public void Ping()
		{
			// The publisher name sys always passes Subscriptions.Accept, so pings reach the client
			// with no subscriber.
			enqueueItem(new QueueItem(new Message.Ping(), "sys"));
		}

		public override String ID
		{
			get { return m_strConnID; }
		}

		public bool IsStarted
		{
			get { return m_bStarted; }
		}

		public long LastSentID
		{
			get { return m_lLastSentID; }
		}

		public DateTime LastActivity
		{
			get { return new DateTime(Interlocked.Read(ref m_lLastActivityTicks)); }
		}

		public override Privitix.Directory.Session Session
		{
			get { return m_session; }
		}

		protected HttpListenerContext Context
		{
			get { return m_context; }
		}

		protected Stream OutputStream
		{
			get { return m_stream; }
		}

		public bool IsValid
		{
			// doProcessQueue checks this before scheduling a pass, unless told to skip the check.
			get { return m_context != null && m_bStarted && m_bContextReady; }
		}

		/// <exception cref="SessionDoesNotExistException"></exception>
		/// <exception cref="SessionExpiredException"></exception>
		/// <exception cref="System.IO.IOException"></exception>		
		/// <exception cref="AuthenticationException"></exception>
		public void ProcessRequest(HttpListenerContext context, GenericHttpListenerBase listener)
		{
			// Kept so that TriggerConnectionError can report failures from later passes.
			m_listener = listener;

			using (new AutoRoundTrip(DAOFactory.PoolID.Rpc))
			{
				bool bCloseContext = true;
				try
				{
					// For a path /a/b/subscribe/p/42, Segments holds "/", "a/", "b/",
					// "subscribe/", "p/", "42"; the command is subscribe, the publisher is p and
					// the ID filter is 42.
					String segments = context.Request.Url.Segments.Length > 3 ? context.Request.Url.Segments[3].Trim('/') : String.Empty;

					if (segments == "open")
					{
						// The open response becomes the output channel, so it stays open; for
						// other commands the finally block closes it.
						bCloseContext = false;
						if (IsStarted)
						{
							Restart(context);
						}
						else
						{
							Start();
						}
					}
					else
					{
						String publisherName = context.Request.Url.Segments.Length > 4 ? context.Request.Url.Segments[4].Trim('/') : String.Empty;
						String idFilter = context.Request.Url.Segments.Length > 5 ? context.Request.Url.Segments[5].Trim('/') : String.Empty;

						int iClientHandleID = -1;

						// TryParse writes 0 on failure, so a missing hid yields handle 0, which
						// still passes the checks against -1.
						int.TryParse(context.Request.QueryString["hid"], out iClientHandleID);

						string strSessionID = GetSessionID(context);

						string strCurrSessionID = strSessionID;
						
						// An empty sid is accepted; a different non-empty sid ends in the generic
						// catch branch with status 500.
						if (!String.IsNullOrEmpty(strCurrSessionID) && strCurrSessionID != m_strSessionID)
						{
							throw new Exception(String.Format("SessionID changed from {0} to {1}. tear down...", m_strSessionID, strCurrSessionID));
						}

						int iAppID = 0;
						// A new aid re-authenticates. The request is passed because a hibernated
						// connection has no stored context to read the address from.
						if (TryGetApplicationID(context, out iAppID))
						{
							if (iAppID != m_iApplicationID)
							{
								m_iApplicationID = iAppID;
								Login(context);
							}
						}							

						context.Response.Headers.Add("Cache-Control: no-cache");
						context.Response.Headers.Add("Content-Type: text/plain");

						ProfilerManager.Profile("Push", segments);

						if (segments == "subscribe")
						{
							MessagePublisher publisher = MessagePublisherRepository.GetPublisher(publisherName);
							if (publisher != null)
							{
								ProfilerManager.Profile("Push", String.Format("{0}.{1}", publisher.Namespace, publisher.Name));

								Int64 selectedMsgID = 0;
								Int64.TryParse(idFilter, out selectedMsgID);

								if (iClientHandleID > -1)
								{
									OutputFilter filter = m_NOPFilter;

									// A positive trailing ID selects an IDFilter for that message
									// ID; anything else, including an unparsable value, uses the
									// shared filter.
									if (selectedMsgID > 0)
										filter = new IDFilter(selectedMsgID);

									// Runs on the queue worker instead of this request thread, so
									// the unlocked Subscriptions maps are changed in the same pass
									// that filters messages; this call waits up to 10 seconds.
									executeCommandAction(() =>
									{
										m_subscriptions.Add(iClientHandleID, publisher.FullName, filter);

										using (TimedLock timedLock = TimedLock.Lock(m_oPublisherLock, "Publisher.Subscribe"))
										{
											// One handler per publisher, however many handles
											// subscribe to it.
											if (!m_lstPublishers.Contains(publisher))
											{
												m_lstPublishers.Add(publisher);
												publisher.OnMessagesAvailable += new MessagesAvailableHandler(onNewMessages);
											}
										}
									});
								}
							}
						}
						else if (segments == "unsubscribe")
						{
							if (iClientHandleID > -1)
							{
								executeCommandAction(() =>
								{
									Subscriptions.Subscriber subscriber = m_subscriptions.Remove(iClientHandleID);
									if (subscriber != null)
									{
										ProfilerManager.Profile("Push", subscriber.PublisherName);
										// The handler is detached only when the publisher's last
										// handle is gone. -= with a new delegate removes the old
										// one because delegates with the same target and method
										// compare equal.
										if (m_subscriptions.Count(subscriber.PublisherName) == 0)
										{
											MessagePublisher publisher = MessagePublisherRepository.GetPublisher(subscriber.PublisherName);
											if (publisher != null)
											{
												publisher.OnMessagesAvailable -= new MessagesAvailableHandler(onNewMessages);

												using (TimedLock timedLock = TimedLock.Lock(m_oPublisherLock, "Publisher.Unsubscribe"))
												{
													m_lstPublishers.Remove(publisher);
												}
											}
										}
									}
								});
							}
						}

						// Every command except open, including subscribe and unsubscribe, is also
						// passed to the subclass.
						ProcessCommand(segments, context);
					}
				}
				catch (Exception ex)
				{
					bCloseContext = true;
					// Authentication failures map to 401, BlockException to 503, and anything else
					// to 500 and is logged. The status is set before the rethrow so the closed
					// response carries it.
					int iStatus = 500;

					if (!(ex is SessionDoesNotExistException)
					 && !(ex is SessionExpiredException)
					 && !(ex is AuthenticationException))
					{
						if (ex is BlockException)
						{
							iStatus = 503;
						}
						else
						{
							string strRequestURL = context != null ? context.Request.Url.ToString() : "[NULL]";
							m_nlog.ErrorException("Failed to process request: " + strRequestURL, ex);
							ProfilerManager.ProfileError(String.Format("{0} connection {1}", ex.Message, this.ToString()));
						}
					}
					else if (context != null)
					{
						iStatus = 401;
					}

					if (context != null)
					{
						context.Response.StatusCode = iStatus;
					}

					throw ex;
				}
				finally
				{
					if (bCloseContext)
					{
						try
						{
							// Closing can throw when the client has already disconnected.
							if (context != null)
								context.Response.Close();
						}
						catch
						{
							// ignore error is expected when client already has disconnected
						}
					}
				}
			}

		}

		/// <summary>
		/// Perform execution on the main thread so as not to break serial execution assurance
		/// Blocks until command has completed, however not indefinetly.
		/// </summary>
		private bool executeCommandAction(Privitix.Functional.Action command)
		{
			// The wrapper signals only after the command returns, so the wait below ends when the
			// change is applied.
			var syncEvent = new AutoResetEvent(false);
			m_commandQueue.Enqueue(() =>
				{
					command.Invoke();
					syncEvent.Set();
				});

			// Passing false schedules the worker even when hibernated or not yet started, so
			// subscriptions can change without an open output.
			doProcessQueue(false);

			// Returns false if the command hasn't run within 10000 ms; it stays queued and may
			// still run later.
			return syncEvent.WaitOne(10000);
		}

		private bool TryGetApplicationID(HttpListenerContext context, out int iApplicationID)
		{
			return Int32.TryParse(context.Request.QueryString["aid"] ?? string.Empty, out iApplicationID);
		}

		private String GetSessionID(HttpListenerContext context)
		{
			return context.Request.QueryString["sid"] ?? string.Empty;
		}

		protected virtual void ProcessCommand(String command, HttpListenerContext context)
		{			
		}

		protected void Hibernate()
		{
			// Keeps the queued messages, subscriptions and session, so Restart can resume; close
			// errors from a departed client are swallowed.
			m_bContextReady = false;

			try
			{
				if (m_stream != null)
					m_stream.Dispose();

			}
			catch
			{ }
			finally
			{ 
				m_stream = null; 
			}

			try
			{
				if (m_context != null)
					m_context.Response.Close();
			}
			catch
			{ }
			finally
			{ 
				m_context = null; 
			}

			// Clearing the flag lets the next trigger schedule a pass once a context is back.
			Interlocked.Exchange(ref m_iThreadWaitingCount, 0);
		}

		private void processQueue(object state)
		{
			try
			{
				Interlocked.Increment(ref _iActiveThreads);

				var processOriginTime = DateTime.UtcNow;

				try
				{
					// Commands go first, so subscriptions added in this pass already apply to the
					// messages filtered below.
					processCommandQueue();

					/// NOTE: Pooling will attach(), but most likely more messages than the one who triggered executiong will have arrived!						
					///       Connections does not have sticky-ness to specific instances of servers due to LB...
					processMessages();

					// The flag is cleared after the work and before the count check. An item that
					// arrived while the flag was 1 could not schedule a pass, so this check picks
					// it up; later items schedule their own pass.
					Interlocked.Exchange(ref m_iThreadWaitingCount, 0);

					if (m_messageBus.Count > 0 || m_commandQueue.Count > 0 )
					{
						doProcessQueue();
					}
				}
				catch (ClientClosedConnectionException)
				{
					// A lost client only hibernates, and queued messages wait for Restart.
					Hibernate();
					ProfilerManager.ProfileOneShot("Push", "Pool");
				}
				catch (Exception ex)
				{
					// Any other failure is reported to the listener and ends the connection.
					TriggerConnectionError(ex);
					m_nlog.ErrorException(ex.GetType().ToString(), ex);
					Dispose();
				}
				finally
				{
					_processTime = (DateTime.UtcNow - processOriginTime).TotalMilliseconds;
					Interlocked.Decrement(ref _iActiveThreads);
				}

			}
			catch(Exception ex)
			{
				// Catches failures from the error path itself, such as Dispose, so nothing escapes
				// onto the thread pool.
				m_nlog.ErrorException("Excepton while disposing", ex);
			}
		}


		private void processCommandQueue()
		{
			try
			{
				Privitix.Functional.Action command;
				while (m_commandQueue.TryDequeue(out command, 0))
				{
					command();
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException("Could not process command queue", ex);
				throw;
			}
		}

		internal void SendPendingPacket()
		{
			 // Flushes a batch held back by MinFillSize; the scheduled pass sends it once it is
			 // old or full enough.
			 if (MinFillSize > 0 && !_packet.IsEmpty)
			 {
				 doProcessQueue();                	
			 }
		}

        /// <summary>
        /// Batch of accepted messages grouped by publisher name under a sequence ID. Packet.Empty,
        /// with ID Int64.MinValue, marks that no batch is in progress.
        /// </summary>
        [Serialize]
        public struct Packet : IComparable<Packet>
        {
            private Dictionary<string, List<MessageContainer>> m_data;
            private long m_seqNumber;
			private int m_count;
			private DateTime _created;

            public Packet(long seqNumber)
            {
				m_seqNumber = seqNumber;
				m_count = 0;
                m_data = new Dictionary<string, List<MessageContainer>>();
				_created =  System.DateTime.UtcNow;
			}

            [Serialize]
            public Dictionary<string, List<MessageContainer>> data
            {
                get { return m_data; }
            }

            [Serialize]
            public long id
            {
                get { return m_seqNumber; }
            }

            /// <summary>
            /// Changes the struct it is called on and returns a copy of it; callers must call it on
            /// the stored field for the change to last.
            /// </summary>
            public Packet Add(IPushMessage message, List<int> subscriberAcceptList, string sourcID)
            {
                if (!m_data.ContainsKey(sourcID))
                    m_data[sourcID] = new List<MessageContainer>();

                m_data[sourcID].Add(new MessageContainer(subscriberAcceptList, message));

				m_count ++;
                return this;
            }

			public int Count
			{
				get { return m_count; }	
			}

            public int CompareTo(Packet other)
            {
                return this.id.CompareTo(other.id);
            }

			public DateTime Created
			{
				get { return _created; }
			}

			static readonly Packet _Empty = new Packet(Int64.MinValue);

			public static Packet Empty
			{
				get { return _Empty; }
			}

			public bool IsEmpty
			{
				// Only IDs are compared, so a freshly made packet with zero messages is not empty;
				// Count gives the message total.
				get { return Empty.CompareTo(this) == 0; }
			}
        }

        [Serialize]
        public struct MessageContainer
        {
            public MessageContainer(List<int> subscriptionAcceptList, IPushMessage message)
                : this()
            {
                // A null list becomes an empty one, so a serialized hid is never null.
                hid = subscriptionAcceptList != null ? subscriptionAcceptList : new List<int>();
                msg = message;
            }

            [Serialize]
            public List<int> hid { get; private set; }
            [Serialize]
            public IPushMessage msg { get; private set; }
        }

        private void processMessages()
		{
			if (IsValid)
			{
                int iSpinCount = 0;

                bool spin;

                do 
	            {
		            // The ID continues from the last send: after packet 7 the next is 8.
		            if(_packet.IsEmpty)
                        _packet = new Packet(m_lLastSentID + 1);

					using (new AutoRoundTrip(DAOFactory.PoolID.Rpc))
					{
						/// NOTE: Do processing within DAO Scope!
						QueueItem item;
						// Drains without waiting; TryDequeue with timeout 0 returns false as soon
						// as the bus is empty.
						while (m_messageBus.TryDequeue(out item, 0))
						{
							List<int> acceptedByHandlerIDs = new List<int>();
							if (accept(item, out acceptedByHandlerIDs))
							{
								// Called on the field itself, so the count change stays in
								// _packet.
								_packet.Add(item.Message, acceptedByHandlerIDs, item.PublisherName);
							}

							// With MaxFillSize 50 the drain stops at the 50th accepted message,
							// and the rest stay in the bus for the next loop or pass.
							if (MaxFillSize > 0 && _packet.Count >= MaxFillSize)
							    break;
						}
					}

					try
					{
						// Holding rule: with MinFillSize 10 and MaxFillTime 500 ms, a packet of 3
						// messages created 200 ms ago stays unsent until SendPendingPacket or new
						// messages start another pass.
						if (MinFillSize > 0 && _packet.Count < MinFillSize  && (DateTime.UtcNow - _packet.Created).TotalMilliseconds < MaxFillTime) 
						{
							/// dont send yet, try waite until we have assembled more to send
							/// NOTE: no IO activity must be done here! 
						}
						else
						{
							if(_packet.Count > 0)
							{
								// The ID is recorded before the write; resetting to Empty
								// afterwards makes the next loop start a new packet.
								m_lLastSentID = _packet.id;

								_iMessageCount += _packet.Count;

								_iLastPacetSize = _packet.Count;

								PacketToClient(_packet);

								_packet = Packet.Empty;

								long lCurTicks = DateTime.UtcNow.Ticks;

								_iLastProcessTime = lCurTicks - m_lLastActivityTicks;

								Interlocked.Exchange(ref m_lLastActivityTicks,lCurTicks);

								// A non-stream connection sends at most one packet per pass.
								if (!IsStream) 
                                    break;
							}
						}
					}
					catch (System.MethodAccessException e)
					{
                        m_nlog.ErrorException("Most likley push is invoked from Scripting runned under partially trusted context", e);
						break;
					}
					catch (Exception ex)
					{
						// The packet's messages are dropped. The wrapped exception makes
						// processQueue hibernate rather than dispose.
						_packet = Packet.Empty;
						throw new ClientClosedConnectionException(String.Format("Connection: {0}. OutpuStream unavailable.", this), ex);
					}

					// A stream connection loops again only while SPIN_COUNT allows and messages
					// wait; with SPIN_COUNT 0, 0 < 0 is false, so there is one iteration.
					if (IsStream && (iSpinCount++ < SPIN_COUNT) && m_messageBus.Count > 0)
					{
						spin = true;
					}
					else
				    {
						spin = false;    
				    }
				} while (spin);
			}
		}

		/// <summary>
		/// Extra loops a stream connection may make in one processMessages call, shared by every
		/// connection.
		/// </summary>
		public static int SPIN_COUNT = 0; 

		private bool accept(QueueItem item, out List<int> acceptedByHandlerIDs)
		{
			// After Dispose every message is rejected, even if a pass is still draining.
			if (m_bIsDisposed)
			{
				acceptedByHandlerIDs = new List<int>();
				return false;
			}

			IPushMessage message = item.Message;

			// Subscription filters decide first and also collect the handle IDs that accept the
			// message.
			if (!m_subscriptions.Accept(message, item.PublisherName, out acceptedByHandlerIDs))
				return false;

			// Route checks use the session from Login: User asks the session for user-level
			// access, Connection compares the user ID, Application the application ID, and Custom
			// runs the route's own filter.
			if (message.Route.Type == Route.RouteType.User && !m_session.CheckUserLevelAccess((int)message.Route.ID))
				return false;

			if (message.Route.Type == Route.RouteType.Connection && m_session.UserID != message.Route.ID)
				return false;

			if (message.Route.Type == Route.RouteType.Application && m_session.ApplicationID != message.Route.ID)
				return false;

			if (message.Route.Type == Route.RouteType.Custom && message.Route.Filter != null && !message.Route.Filter(message, m_session)) 
				return false;

			// All level accepted.
			return true;
		}

		/// <summary>
		/// A queued message together with the full name of the publisher it came from.
		/// </summary>
		private struct QueueItem
		{
			private IPushMessage m_message;

			private String m_strPublisherName;

			public IPushMessage Message
			{
				get { return m_message; }
			}

			public String PublisherName
			{
				get { return m_strPublisherName; }
			}

			public QueueItem(IPushMessage message, String strPublisherName)
			{
				m_message = message;
				m_strPublisherName = strPublisherName;
			}
		}

		private void onNewMessages(MessagePublisher publisher, params IPushMessage[] items)
		{
			// Runs on whichever thread raised the event; it only queues and triggers a pass.
			foreach (IPushMessage message in items)
			{
				m_messageBus.Enqueue(new QueueItem(message, publisher.FullName));
			}

			doProcessQueue();
		}

		private void enqueueItem(QueueItem item)
		{
			m_messageBus.Enqueue(item);

			doProcessQueue();
		}

		private void doProcessQueue()
		{
			doProcessQueue(true);
		}

		private void doProcessQueue(bool checkConnectionValidity)
		{
			// Only the caller that moves the flag from 0 to 1 queues a pass; other triggers leave
			// their items for that pass.
			if ((IsValid || !checkConnectionValidity) && Interlocked.CompareExchange(ref m_iThreadWaitingCount, 1, 0) == 0)
			{
				System.Threading.ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(processQueue), null);
			}
		}

		public int QueueLength
		{
			get { return m_messageBus.Count; }
		}

		protected virtual int MinFillSize
		{
			// 0 turns off the minimum-size hold; MaxFillSize 0 turns off the drain cap, and
			// MaxFillTime is in milliseconds.
			get { return 0; }
		}

		protected virtual int MaxFillSize { 
			get { return 0; } 
		}

		protected virtual int MaxFillTime {
			get { return 0; }
		}
		
		public bool IsDisposed
		{
			get { return m_bIsDisposed; }
		}

		protected abstract void PacketToClient(Packet packet);

		protected abstract bool IsStream { get; }

		public override void Dispose()
		{
			// Set first so that accept rejects messages still being drained.
			m_bIsDisposed = true;

			Hibernate();
			
			m_bStarted = false;

	 		m_messageBus.Close();
	
			m_commandQueue.Close();

			using (TimedLock timedLock = TimedLock.Lock(m_oPublisherLock, "Publisher.Dispose"))
			{
				// Detaching stops publishers from calling onNewMessages on this disposed
				// connection.
				m_lstPublishers.ForEach(publisher => publisher.OnMessagesAvailable -= new MessagesAvailableHandler(onNewMessages));

				m_lstPublishers.Clear();
			}

			m_lLastActivityTicks = 0;

			m_subscriptions.Clear();

            ProfilerManager.ProfileOneShot("Push", GetType().Name + ".Dispose");
		}

		protected void TriggerConnectionError(Exception ex)
		{
			// m_listener is set by ProcessRequest.
			m_listener.TriggerProcessRequestError(this, ex);
		}




		/// <summary>
		/// Two indexes over the same Subscriber objects, one by client handle ID and one by
		/// publisher full name. It has no lock of its own.
		/// </summary>
		protected class Subscriptions
		{
		
			private PushConnection _connection;

			public Subscriptions(PushConnection connection)
			{
				_connection = connection;
			}

			Dictionary<String, List<Subscriber>> _dicSubscribersNamespace = new Dictionary<string, List<Subscriber>>();

			Dictionary<int, Subscriber> _dicSubscribers = new Dictionary<int, Subscriber>();

			/// <summary>
			/// An existing handle ID is left unchanged, so subscribing the same hid again, even to
			/// another publisher, has no effect.
			/// </summary>
			public void Add(int id, String strPubFullName, OutputFilter filter)
			{
				Subscriber subscriber = null;

				_dicSubscribers.TryGetValue(id, out subscriber);

				if (subscriber == null)
				{
					if (!_dicSubscribers.TryGetValue(id, out subscriber))
					{
						List<Subscriber> lstSubscribers;


						subscriber = new Subscriber()
						{
							ID = id,
							PublisherName = strPubFullName,
							Filter = filter
						};

						_dicSubscribers.Add(id, subscriber);

						if (!_dicSubscribersNamespace.TryGetValue(strPubFullName, out lstSubscribers))
						{
							lstSubscribers = new List<Subscriber>();
							_dicSubscribersNamespace.Add(strPubFullName, lstSubscribers);
						}

						lstSubscribers.Add(subscriber);
					}
				}
			}

			/// <summary>
			/// Removes the handle from both indexes and returns it, or null if it is unknown.
			/// </summary>
			public Subscriber Remove(int id)
			{
				Subscriber subscriber = null;

				_dicSubscribers.TryGetValue(id, out subscriber);

				if (subscriber != null)
				{
					_dicSubscribers.Remove(id);

					List<Subscriber> lstSubscribers;

					if (_dicSubscribersNamespace.TryGetValue(subscriber.PublisherName, out lstSubscribers))
					{
                        lstSubscribers.RemoveAll(p => p.ID == id);
					}

					return subscriber;
				}
				else
					return null;
			}

			/// <summary>
			/// Handles 3 and 5 on one publisher, where 5's filter refuses the message, give the
			/// list [3] and true; sys gives true with an empty list.
			/// </summary>
			public bool Accept(IPushMessage message, String strPubFullName, out List<int> acceptedHandlerIDs)
			{
				acceptedHandlerIDs = new List<int>();

				if (strPubFullName == null)
					return false;

				if (strPubFullName == "sys")
					return true;

				bool result = false;

				List<Subscriber> lstSubscribers;

				if (_dicSubscribersNamespace.TryGetValue(strPubFullName, out lstSubscribers))
				{
					foreach (Subscriber subscriber in lstSubscribers)
					{
						if (subscriber.Filter.Accept(_connection, message))
						{
							result = true;
							acceptedHandlerIDs.Add(subscriber.ID);
						}
					}
				}

				return result;
			}

			/// <summary>
			/// 0 for a publisher name that was never subscribed.
			/// </summary>
			public int Count(String strPubFullName)
			{
				int iCount = 0;

				List<Subscriber> lstSubscribers;

				if (_dicSubscribersNamespace.TryGetValue(strPubFullName, out lstSubscribers))
				{
					iCount = lstSubscribers.Count;
				}

				return iCount;
			}

			public void Clear()
			{
				_dicSubscribersNamespace.Clear();
				_dicSubscribers.Clear();
			}

			public class Subscriber
			{
				public int ID;

				public String PublisherName;

				public OutputFilter Filter;

				public override string ToString()
				{
					return String.Format("ID: {0}, Publisher: {1}", ID, PublisherName);
				}
			}
		}
	}
}
