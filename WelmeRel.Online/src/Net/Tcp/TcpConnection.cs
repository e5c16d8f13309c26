/*
 * Base for TCP device connections. Each asynchronous read completes in a callback that hands the
 * work to the RoundTripDispatcher under the connection's ShardKey; _ToProtocol then copies the
 * bytes, feeds them to the protocol and begins the next read. Writes go out one at a time: an
 * AutoResetEvent acts as the single write slot, and data sent while it is taken waits in a queue
 * that the write callback drains. Pooled connections outlive a device disconnect with no socket
 * and can take over the socket of a new connection through RestartPooledConnection, which replays
 * that connection's first data. Read failures decide between full disposal and a pooled
 * disconnect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Privitix.Message;
using Privitix.Threading;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using Privitix.Profiling;
using Privitix.Functional;

namespace WelmeRel.Online.Net.Tcp
{
	public abstract class TcpConnection : NmeaConnection
	{
		//constants
		private const int _arrReceiveLength = 2048;
		private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed as the BeginRead state so a completion knows which socket and stream it was
        /// started on; _ToProtocol compares that stream with the current one and drops completions
        /// from a replaced stream.
        /// </summary>
        private class AsyncParams
        {
            public Socket Socket { get; set; }
            public Stream Stream { get; set; }
        }

		//members
		private Stream			_streamClient	= null;
		/// <summary>
		/// One receive buffer shared by every read; each read's bytes are copied out before the
		/// next BeginRead refills it.
		/// </summary>
		private byte[]			_arrReceive		= new byte[_arrReceiveLength];
		private Socket			_socket			= null;
		private string			_strClientAddress = null;
		/// <summary>
		/// Set once in the first Start from the socket's two endpoints; _ToProtocol uses it at
		/// every read to pick the DAO pool.
		/// </summary>
		private bool			_bLoginFromLocalIP = false;
		/// <summary>
		/// Keeps Start from beginning a second read; set by Start and RestartPooledConnection,
		/// cleared only by the instance _ShutDownSocket.
		/// </summary>
		private bool			_bStarted		= false;
		/// <summary>
		/// Set for outgoing connections whose first read waits until a Session exists and Start is
		/// called again.
		/// </summary>
		private bool			_bDelayedStart	= false;
		/// <summary>
		/// Starts signalled, meaning no write is in flight; WaitOne(0) claims the slot, and it is
		/// set again when the write callback finds the queue empty, on shutdown, and after the wait
		/// before disposal in _ToProtocol.
		/// </summary>
		private AutoResetEvent	_evWriteAsync	= new AutoResetEvent(true);
		/// <summary>
		/// Created on first need; holds chunks sent while a write is in flight, removed oldest
		/// first by _WriteCallback.
		/// </summary>
		private List<byte[]>	_lstWriteQueue	= null;
		/// <summary>
		/// Held both while claiming the write slot and while the callback releases it, so a chunk
		/// cannot be queued just after the callback decided the queue was empty.
		/// </summary>
		private object			_oLockWriteQueue = new object();

		/// <summary>
		/// Wraps an accepted or connected socket; ClientAddress is the remote endpoint text, and
		/// the stream gets a 100 ms write timeout.
		/// </summary>
		public TcpConnection(Socket socket)
		{
			_socket = socket;
			_streamClient = new NetworkStream(_socket);
			_streamClient.WriteTimeout = 100;
			_strClientAddress = socket.RemoteEndPoint.ToString();
		}

		/// <summary>
		/// Stream-only connection: no socket is kept, so Start skips the local-address check and
		/// ClientAddress stays null.
		/// </summary>
		public TcpConnection(Stream streamClient)
		{
			if (streamClient == null) throw new ArgumentException("streamClient may not be null");
			_streamClient = streamClient;
		}
		/// <summary>
		/// Moves the socket and stream of connNew, the connection that called UsePooledConnection,
		/// into this pooled one. If a device is still attached it is reported as disconnected and
		/// its socket is closed after the swap; then a reconnect is reported and the pending data
		/// is replayed on the dispatcher.
		/// </summary>
		public virtual bool RestartPooledConnection(TcpConnection connNew, byte[] arrData)
		{
			Socket				socketNew = null;
			Stream				streamNew = null;

			// From here connNew holds no socket or stream, so its later disposal closes nothing
			// this connection now uses.
			connNew.DetachClient(out socketNew, out streamNew);

			if (!PoolConnection)
			{
				throw new InvalidOperationException("You cannot restart a connection that is not pooled");
			}

			if (_streamClient != null)
			{
				// Disconnect current connection
				TriggerPooledDisconnect();
				Privitix.Profiling.ProfilerManager.Profile("Message", this.Protocol.StringID + ".Device Disconnect");
				TriggerConnectionInfo(this, "Device Disconnect");
				
				// Shutdown callback
				Socket				socketOldConn = _socket;
				Stream				streamOldConn = _streamClient;

				// The fields are switched before the old socket is shut down, so a later
				// completion of the old stream fails the ReferenceEquals check in _ToProtocol and
				// returns.
				_socket = socketNew;
				_streamClient = streamNew;
				_strClientAddress = socketNew.RemoteEndPoint.ToString();
				_ShutDownSocket(socketOldConn, streamOldConn);
			}
			else
			{
				_socket = socketNew;
				_streamClient = streamNew;
				_strClientAddress = socketNew.RemoteEndPoint.ToString();
			}

			Privitix.Profiling.ProfilerManager.Profile("Message", this.Protocol.StringID + ".Device Reconnect");
			TriggerConnectionInfo(this, "Device Reconnect");
			// Marked started so Start does not begin a second read; the read on the new stream is
			// begun by _ToProtocol after the replay, since _streamClient is then non-null.
			_bStarted = true;

            // The replay runs with asyncResult null, so _ToProtocol feeds arrData straight to the
            // protocol without opening a DAO round trip.
            RoundTripDispatcher.GetInstance().Enqueue(ShardKey, () =>
			{
				_ToProtocol(null, arrData);
			});

			return true;
		}

		/// <summary>
		/// Called on a new connection with its first data and an ID. When the listener finds a
		/// pooled connection with that ID and restarts it, this connection is marked to delete on
		/// disconnect and disposed, its socket having already moved over through DetachClient.
		/// Returns false for non-pooled connections or when no listener or matching connection
		/// exists.
		/// </summary>
		public bool UsePooledConnection(byte[] arrData, string strID)
		{
			bool					bResult = false;

			if (PoolConnection)
			{
				GateApplication			app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
				// The listener is looked up by this protocol's StringID and the tcp transport; a
				// listener that is not a TcpNmeaListener gives null and no pooling.
				TcpNmeaListener			listener = app.GetListener(Protocol.StringID, this.Transport) as TcpNmeaListener;

				if (listener != null)
				{
					bResult = listener.UsePooledConnection(this, arrData, strID);
					if (bResult)
					{
						this.TriggerConnectionInfo(this, "_DeleteOnDisconnect");
						this.Dispose();
					}
				}
			}

			return bResult;
		}
		/// <summary>
		/// False here; pooled connection types override it.
		/// </summary>
		public virtual bool PoolConnection
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true if the connection is in a stand-by state (a pooled connection that has not yet started)
		/// </summary>
		public virtual bool IsPooled
		{
			get
			{
				// _streamClient is null between a pooled disconnect in _ToProtocol and the next
				// RestartPooledConnection, and after DetachClient.
				return _streamClient == null && PoolConnection;
			}
		}
	
		/// <summary>
		/// Hands the socket and stream to the caller and forgets them, so disposing this connection
		/// afterwards leaves them open.
		/// </summary>
		public virtual void DetachClient(out Socket socket, out Stream stream)
		{
			socket = _socket;
			stream = _streamClient;

			_socket = null;
			_streamClient = null;
		}

		/// <summary>
		/// Begins reading. A null stream throws, so a pooled connection in stand-by cannot be
		/// started this way. Incoming connections read at once; outgoing ones only record a delayed
		/// start, and their read begins on a later call once a Session exists.
		/// </summary>
		public override void Start()
		{
			AsyncParams param;

            if (_streamClient == null)
                throw new ArgumentNullException("Stream may not be null when TcpConnection.Start() is called");

            if ( !_bStarted )
			{
				if ( _socket != null )
				{
					string		strRemoteIP;
					string		strLocalIP;

					strRemoteIP = _socket.RemoteEndPoint.ToString();
					strLocalIP = _socket.LocalEndPoint.ToString();
					// Strips the port by cutting at the first ':', which assumes an IPv4
					// "a.b.c.d:port" form. Equal addresses (the local web parts) send round trips
					// to the Rpc database pool.
					strRemoteIP = strRemoteIP.Substring( 0, strRemoteIP.IndexOf( ':' ) );
					strLocalIP = strLocalIP.Substring( 0, strLocalIP.IndexOf( ':' ) );
					_bLoginFromLocalIP = strRemoteIP == strLocalIP;
				}

				if (Outgoing)
				{
					_bDelayedStart = true;
				}
				else
				{
					param = new AsyncParams();
					param.Stream = _streamClient;
					param.Socket = _socket;
					_streamClient.BeginRead(_arrReceive, 0, _arrReceive.Length, _ReadCallback, param);
				}
				_bStarted = true;
			}
			else if (_bDelayedStart && Session != null && Outgoing)
			{
				// Restart when session has been set, only for outgoing connections
				param = new AsyncParams();
				param.Stream = _streamClient;
				param.Socket = _socket;
				_streamClient.BeginRead(_arrReceive, 0, _arrReceive.Length, _ReadCallback, param);
				// Cleared so further Start calls do nothing.
				_bDelayedStart = false;
			}

		}
		public override string ClientAddress
		{
			get
			{
				return _strClientAddress;
			}
		}
		public override string Transport
		{
			get
			{
				return "tcp";
			}
		}

		protected System.Net.Sockets.Socket Socket
		{
			get
			{
				return _socket;
			}
		}

		public override string ToString()
		{
			if (GateUser == null)
				return base.ToString();
			
			return GateUser + "@TcpConnection";
		}
			

		/// <summary>
		/// Sends one chunk. If the write slot is free the chunk is written asynchronously;
		/// otherwise it joins the queue and _WriteCallback writes it after the earlier ones,
		/// keeping call order. A BeginWrite failure logs and disposes the connection, and with no
		/// stream the data is not sent.
		/// </summary>
		protected override void DoProtocolToDevice(byte[] arrData)
		{
			CheckDisposed();
			if (_streamClient != null)
			{
				bool		bDispose = false;

				using( TimedLock.Lock( _oLockWriteQueue ) )
				{
					// The slot is held by a write in flight, so the chunk waits rather than
					// starting a second BeginWrite.
					if (!_evWriteAsync.WaitOne(0, false))
					{
						if (_lstWriteQueue == null) _lstWriteQueue = new List<byte[]>();
						_lstWriteQueue.Add(arrData);
					}
					else
					{
						try
						{
                            if (_streamClient != null)
                                _streamClient.BeginWrite(arrData, 0, arrData.Length, _WriteCallback, null);
						}
						catch (Exception e)
						{
							_nlog.InfoException("Error writing to TCP socket.", e);
							bDispose = true;
						}
						if (bDispose)
						{
							Dispose();
						}
					}
				}
			}
		}
		/// <summary>
		/// Completes a write and, under the queue lock, either starts the oldest queued chunk or
		/// frees the write slot. Example: with A in flight and B, C queued, the callbacks write B,
		/// then C, then set the event. A failure here disposes the connection; the outer handler
		/// only logs what escapes that.
		/// </summary>
		private void _WriteCallback(IAsyncResult asyncResult)
		{
            try
            {
                byte[] data = null;
                try
                {
                    if (_streamClient != null)
                        _streamClient.EndWrite(asyncResult);

                    using (TimedLock.Lock(_oLockWriteQueue))
                    {
                        if (_lstWriteQueue != null && _lstWriteQueue.Count > 0)
                        {
                            data = _lstWriteQueue[0];
                            _lstWriteQueue.RemoveAt(0);
                        }
                        if (data != null)
                        {
                            // The slot stays taken because this write continues the chain; its
                            // callback repeats the check.
                            _streamClient.BeginWrite(data, 0, data.Length, _WriteCallback, null);
                        }
                        else
                        {
                            _evWriteAsync.Set();
                        }

                    }
                }
                catch (Exception e)
                {
                    _nlog.InfoException("Error writing to socket (in callback)", e);
                    Dispose();
                }
            }
            catch (Exception e)
            {
                _nlog.ErrorException("Unexpected error", e);
            }
		}
		/// <summary>
		/// Runs on the completion thread and does no reading itself; EndRead and all processing
		/// happen in _ToProtocol on the dispatcher under ShardKey.
		/// </summary>
		private void _ReadCallback(IAsyncResult asyncResult)
		{
            try
            {
                // Enqueue to worker thread
                bool enqueued = RoundTripDispatcher.GetInstance().Enqueue(ShardKey, () => { _ToProtocol(asyncResult, null); });
                // A refused enqueue is only logged: EndRead is not called and no next read is
                // begun for this connection.
                if (!enqueued)
                {
                    _nlog.Error(string.Format("Failed to Enqueue message in {0}. RoundTripDispatcher has been disposed.", GetType()));
                }
            }
            catch (Exception e)
            {
                try 
                {
                    _nlog.ErrorException("ReadCallback", e);
                }
                catch { }
            }
		}
		/// <summary>
		/// Handles one read completion (asyncResult set) or one replay of pooled data (asyncResult
		/// null). For a read it checks the stream is still current, opens a DAO round trip, ends
		/// the read and copies the bytes; both paths then open a connection round trip and pass the
		/// bytes to DeviceToProtocol. Blocking, authentication, authorization, unknown-device and
		/// unexpected errors dispose the connection; a closed client, IO, connection and
		/// lock-timeout errors ask for a pooled disconnect. Afterwards the next read is begun if a
		/// stream remains.
		/// </summary>
		private void _ToProtocol(IAsyncResult asyncResult, byte[] arrPooledData)
		{
			bool				bDispose = false;
			bool				bPooledDispose = false;
			byte[]				arrReceive = null;
			AsyncParams			asyncParams = null;

			try
			{
				if (asyncResult != null)
				{
					asyncParams = asyncResult.AsyncState as AsyncParams;
					if (asyncParams == null) throw new InvalidOperationException("Stream was not passed in BeginRead");

					// The stream differs once RestartPooledConnection swapped it in or shutdown
					// set it to null; such a completion is dropped without EndRead.
					if (!ReferenceEquals(asyncParams.Stream, _streamClient))
					{
						// This is an out-dated callback
						return;
					}
					// Pool chosen by _bLoginFromLocalIP; the round trip is closed by EndRoundTrip
					// in the finally block.
					DAOFactory.StartRoundTrip(_bLoginFromLocalIP ? DAOFactory.PoolID.Rpc : DAOFactory.PoolID.Default);

					// Get the received data
					int iBytesRead = asyncParams.Stream.EndRead(asyncResult);

					// When reading the received data asynchronously, iBytesRead
					// might be 0 if the remote host has closed the connection
					if (iBytesRead == 0)
					{
						throw new ClientClosedConnectionException("Client closed connection " + this);
					}

					// Copy the receive buffer so we can continue to read from the socket
					arrReceive = new byte[iBytesRead];
					// Example: a 300-byte read from the 2048-byte buffer yields a new 300-byte
					// array, kept apart from _arrReceive, which the next BeginRead refills.
					System.Buffer.BlockCopy(_arrReceive, 0, arrReceive, 0, iBytesRead);
				}
				else
				{
					// Replay from RestartPooledConnection: the bytes are used as given.
					arrReceive = arrPooledData;
				}
				StartConnectionRoundTrip();
				DeviceToProtocol(arrReceive);
			}
			catch (BlockException e)
			{
				// Blocked
				_nlog.InfoException("Block", e);
				bDispose = true;
			}
			catch (Privitix.Directory.AuthenticationException e)
			{
				// Invalid (username, password)
				_nlog.InfoException("Authentication", e);
				bDispose = true;
			}
			catch (AuthorizationException e)
			{
				// No permission
				_nlog.InfoException("Authorization", e);
				bDispose = true;
			}
			catch (DeviceNotFoundException e)
			{
				_nlog.InfoException("Device not found", e);
				bDispose = true;
			}
			catch (ClientClosedConnectionException)
			{
				_nlog.Info("Client closed connection {0}", this);
				bPooledDispose = true;
			}
			catch (System.IO.IOException)
			{
				_nlog.Info("Connection closed {0}, {1}", this, ClientAddress);
				bPooledDispose = true;
			}
			catch (ConnectionException e)
			{
				_nlog.ErrorException(string.Format("{0}, {1}", this, ClientAddress), e);
				bPooledDispose = true;
			}
            catch (Privitix.Threading.LockTimeoutException e)
            {
                _nlog.ErrorException(string.Format("{0}, {1}", this, ClientAddress), e);
                bPooledDispose = true;
            }
			catch (Exception e)
			{
                if (IsDisposing() || IsDisposed())
                {
                    // Ignore exceptions after Dispose, these result from disposed internal objects (SP-478)
                }
                else
                {
                    _nlog.ErrorException(string.Format("{0}, {1}", this, ClientAddress), e);
                    bDispose = true;
                }
			}

			try
			{
				try
				{
					// A pooled connection with a Session survives: its socket is closed and, if
					// still current, its fields cleared so a later restart can fill them; anything
					// else falls through to full disposal.
					if (bPooledDispose)
					{
						if (PoolConnection && Session != null)
						{
							// Disconnect current connection
						
							TriggerPooledDisconnect();

							// Shutdown callback
							if ( asyncParams != null )
								_ShutDownSocket( asyncParams.Socket, asyncParams.Stream );
							// The closed socket is let go, so no read is started on it; a socket that a
							// restart put in its place meanwhile is kept.
							if ( asyncParams != null && ReferenceEquals( asyncParams.Stream, _streamClient ) )
							{
								_socket = null;
								_streamClient = null;
							}

							ProfilerManager.ProfileOneShot( "Message", Protocol.StringID + ".Device Disconnect" );
							TriggerConnectionInfo( this, "Device Disconnect" );
						}
						else
						{
							// This is not a pooled connection, dispose it completely
							bDispose = true;
						}
					}

					if (bDispose)
					{
						// An answer still being written (such as the refusal of a failed login) goes out before the
						// socket closes, for at most a second: closing the socket under the write drops it.
						if (_evWriteAsync.WaitOne(1000, false)) _evWriteAsync.Set();
						Dispose();
					}
					// A pooled disconnect and the shutdown in DoDispose both clear _streamClient,
					// so the read loop goes on only while the connection keeps a current stream;
					// the new AsyncParams records the current socket and stream, which after a
					// restart are the new ones.
					if (_streamClient != null)
					{
						_streamClient.BeginRead(_arrReceive, 0, _arrReceive.Length, _ReadCallback, new AsyncParams { Socket = _socket, Stream = _streamClient} );
                    }
					
				}
				catch (System.IO.IOException)
				{
					_nlog.Info("Connection closed {0}, {1}", this, ClientAddress);
				}
				catch (Exception e)
				{
					_nlog.ErrorException(string.Format("Error disposing connection {0}", this), e);
				}
			}
			finally
			{
				// DAO round trips are opened only for socket reads, so replayed pooled data has
				// only its connection round trip to close here.
				EndConnectionRoundTrip();
				if (asyncResult != null)
				{
					DAOFactory.EndRoundTrip(null);
				}
			}
		}

		/// <summary>
		/// Closes and clears the socket and stream through the instance _ShutDownSocket.
		/// </summary>
		protected override void DoDispose()
		{
			_ShutDownSocket();
		}

		/// <summary>
		/// A Shutdown failure is only logged so Close still runs; the stream is closed even when
		/// socket is null, as for the stream-only constructor.
		/// </summary>
		private static void _ShutDownSocket(System.Net.Sockets.Socket socket, Stream stream)
		{
			if (socket != null)
			{
				try
				{
					socket.Shutdown(SocketShutdown.Both);
				}
				catch (Exception e)
				{
					_nlog.InfoException("Socket shutdown", e);
				}
				socket.Close();
			}

			if (stream != null)
			{
				stream.Close();
			}
		}

		/// <summary>
		/// Clears the fields before closing so pending callbacks see no current stream, resets
		/// _bStarted so a later Start can read again, and sets _evWriteAsync so the write slot is
		/// not left held.
		/// </summary>
		private void _ShutDownSocket()
		{
			_bStarted = false;
			System.Net.Sockets.Socket socket = _socket;
			Stream stream = _streamClient;
			_evWriteAsync.Set();
			_socket = null;
			_streamClient = null;

			_ShutDownSocket(socket, stream);
		}

	}
}
