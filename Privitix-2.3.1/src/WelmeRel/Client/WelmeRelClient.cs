using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Specialized;

using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Client
{
  /// <summary>
  /// Provides methods for logging into WelmeRel Server from .Net
  /// enviroments (C#, VisualBasic.Net, IronPython etc)
  /// It is possible for one thread to establish a connection before another thread
  /// uses the connection to send and/or receive data through this class.
  /// </summary>
  public class WelmeRelClient
  {
    /// <summary>
    /// WelmeRelClient may be in read (receive track points from other user)
    /// or write (send track points of this user to other users) mode.
    /// Server does not allow one client instance to do both operations.
    /// </summary>
    private enum ClientMode
    {
      /// <summary>
      /// Mode has not been set i.e. invalid mode
      /// </summary>
      NotSet,

      /// <summary>
      /// Logged in to server, but not in read or write mode
      /// </summary>
      Connected,

      /// <summary>
      /// Login error
      /// </summary>
      Error,

      /// <summary>
      /// Connection to server unexpectedly dropped
      /// </summary>
      Disconnected,

      /// <summary>
      /// Read/receive mode
      /// </summary>
      ReadData,

      /// <summary>
      /// Write/send mode
      /// </summary>
      WriteData

    }

    #region Fields
    /// <summary>
    /// Size of the stream read buffer
    /// </summary>
    private const int m_arrReceiveLength = 128;
    private string m_strDomain = null;
    private string m_strUsername = null;
    private string m_strPassword = null;
    private string m_strHostname = null;
    private int m_iPort = 0;

    private TcpClient m_tcpClient = null;
    private NetworkStream m_stream = null;
    private byte[] m_arrReceive = new byte[m_arrReceiveLength];     // stream read buffer
    private Parser m_parser = new Parser();

    /// <summary>
    /// Default connect timeout in milliseconds
    /// </summary>
    private int m_iConnectTimeout = 30000;

    // holds true if this client is connected asynchronously
    private bool m_bIsConnectAsync = false;

    // indicates whether a login sequence is in progress
    private bool m_bConnecting = false;
    private bool m_bConnectTimeout = false;
    private ManualResetEvent m_evConnect = new ManualResetEvent(false);

    private ClientMode m_clientMode = ClientMode.NotSet;
    private ManualResetEvent m_evDisconnect = new ManualResetEvent(false);

    // stored session info for error and session messages
    private FRERR m_frerr = null;
    private FRSES m_frses = null;

    // for storage in Dictionary
    private ListDictionary m_listTrackPoints = new ListDictionary();

    // list of usernames in use by this client (add/remove trackPoint)
    private ListDictionary m_listUsernames = new ListDictionary();

    // if OnError is executing, m_Disconnect does not wait for the disconnect event
    private bool m_bOnErrorExecuting = false;

    // managed thread id of the read callback while it processes sentences, 0 otherwise
    private volatile int m_iReadThreadId = 0;

    // true if Disconnect() was called explicitly
    private bool m_bDisconnectCalled = false;

    private bool m_bTrackPointAsync = false;
    private string m_strBuddyUsername = null;

    /// <summary>
    /// Logger
    /// </summary>
    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    #endregion

    /// <summary>
    /// Creates an instance of <see cref="WelmeRelClient"/>
    /// </summary>
    /// <param name="strHostname">hostname of server</param>
    /// <param name="iPort">port number server listens</param>
    public WelmeRelClient(string strHostname, int iPort)
    {
      m_nlog.Trace("Enter strHostname = {0}, iPort = {1}", strHostname, iPort);

      m_strHostname = strHostname;
      m_iPort = iPort;

      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Creates an instance of <see cref="WelmeRelClient"/> with default hostname and port
    /// </summary>
    public WelmeRelClient()
    {
      m_nlog.Trace("Enter");

      m_strHostname = "tracking-server.example";
      m_iPort = 30175;

      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Gets or sets the integer value which represents the number of milliseconds before
    /// connection attempt times out. Default is 30000 ms (30s)
    /// </summary>
    public int ConnectTimeout
    {
      get { return m_iConnectTimeout; }
      set { m_iConnectTimeout = value; }
    }


    /// <summary>
    /// Connects to server with default domain.
    /// </summary>
    /// <param name="strUsername">username used in login</param>
    /// <param name="strPassword">password used in login</param>
    public virtual void Connect(String strUsername, String strPassword)
    {
      m_nlog.Trace("Enter strUsername = {0}, strPassword = {1}", strUsername, "***");
      Connect(null, strUsername, strPassword);
      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Connects to server.
    /// When this connection is successfully established the <see cref="OnConnected"/> event is fired.
    /// </summary>
    /// <param name="strDomain">domain used in login</param>
    /// <param name="strUsername">username used in login</param>
    /// <param name="strPassword">password used in login</param>
    public virtual void Connect(string strDomain, string strUsername, string strPassword)
    {
      m_nlog.Trace("Enter strDomain = {0}, strUsername = {1}, strPassword = {2}", strDomain, strUsername, "***");

      m_ConnectSetup(strDomain, strUsername, strPassword, false);
      m_Connect(null);

      m_nlog.Trace("Exit");
    }

    /// <summary>
    ///  Connects to the server socket without logging in.
    ///  Throws <see cref="GateConnectException"/> if the connection cannot be made.
    ///  When this connection is successfully established the <see cref="OnConnected"/> event is fired.
    /// </summary>
    public virtual void Connect()
    {
      if (!IsConnected)
      {
        try
        {

          m_tcpClient = new TcpClient();
          m_tcpClient.Connect(m_strHostname, m_iPort);

          m_nlog.Debug("Connected to server socket");

          m_stream = m_tcpClient.GetStream();

          m_frses = new FRSES("dummy");
          m_clientMode = ClientMode.Connected;

          // begin to recieve data asynchronously
          m_stream.BeginRead(m_arrReceive, 0, m_arrReceive.Length, new AsyncCallback(m_ReadCallback), null);

          OnConnected();
        }
        catch (Exception ex)
        {
          m_ClearSession();
          throw new GateConnectException("Could not connect to server", ex);
        }
      }
    }

    /// <summary>
    /// Asynchronously connects to server with default domain.
    /// </summary>
    /// <param name="strUsername">username used in login</param>
    /// <param name="strPassword">password used in login</param>
    public virtual void ConnectAsync(String strUsername, String strPassword)
    {
      m_nlog.Trace("Enter strUsername = {0}, strPassword = {1}", strUsername, "***");
      ConnectAsync(null, strUsername, strPassword);
      m_nlog.Trace("Exit");
    }


    /// <summary>
    /// asynchronously connects to server
    /// When this connection is successfully established the <see cref="OnConnected"/> event is fired.
    /// </summary>
    /// <param name="strDomain">domain used in login</param>
    /// <param name="strUsername">username used in login</param>
    /// <param name="strPassword">password used in login</param>
    public virtual void ConnectAsync(string strDomain, string strUsername, string strPassword)
    {
      m_nlog.Trace("Enter strDomain = {0}, strUsername = {1}, strPassword = {2}", strDomain, strUsername, "***");
      m_ConnectSetup(strDomain, strUsername, strPassword, true);

      ThreadPool.QueueUserWorkItem(new WaitCallback(m_Connect));

      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Common for both synchronous and asynchronous connection attempts
    /// </summary>
    /// <param name="strDomain"></param>
    /// <param name="strUsername"></param>
    /// <param name="strPassword"></param>
    /// <param name="bIsAsync"></param>
    private void m_ConnectSetup(string strDomain, string strUsername, string strPassword, bool bIsAsync)
    {
      m_nlog.Trace("Enter strDomain = {0}, strUsername = {1}, strPassword = {2}, bIsAsync = {3}",
        strDomain, strUsername, "***", bIsAsync);

      if (IsConnected)
      {
        throw new InvalidOperationException("Client is already logged into server");
      }

      m_strDomain = strDomain;
      m_strUsername = strUsername;
      m_strPassword = strPassword;

      m_evConnect.Reset();
      m_evDisconnect.Reset();
      m_bIsConnectAsync = bIsAsync;
      m_bConnecting = true;
      m_bDisconnectCalled = false;

      m_clientMode = ClientMode.NotSet;

      lock (m_listTrackPoints)
      {
        m_listTrackPoints.Clear();
        m_listUsernames.Clear();
      }
      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// actual connect method, 
    /// </summary>    
    private void m_Connect(object objState)
    {
      m_nlog.Trace("Enter");

      try
      {
        m_nlog.Info("Try connect {0}", this);

        bool bStillConnecting = true;
        lock (this)
        {
          bStillConnecting = m_bConnecting;
          if (!bStillConnecting)
          {
            m_nlog.Trace("bConnecting == false");
            m_evDisconnect.Set();
          }
          else
          {
            // connect to host and get socket stream
            m_tcpClient = new TcpClient();
            m_tcpClient.Connect(m_strHostname, m_iPort);
            m_nlog.Debug("Connected to server socket");

            m_stream = m_tcpClient.GetStream();

            // start receive thread
            m_stream.BeginRead(m_arrReceive, 0, m_arrReceive.Length,
                new AsyncCallback(m_ReadCallback), null);

            // create and send login command
            FRLIN frLogin = new FRLIN(m_strDomain, m_strUsername, m_strPassword);
            byte[] arrsnd = frLogin.ToByteArray();

            m_nlog.Trace("StreamWrite: {0}", frLogin);
            m_stream.Write(arrsnd, 0, arrsnd.Length);
          }
        }

        // wait for response from server
        if (bStillConnecting)
        {
          // setup timeout timer
          m_bConnectTimeout = false;
          Timer timerTimeout = new Timer(new TimerCallback(m_connectTimeout),
                  null,
                  m_iConnectTimeout,  // first timeout in millisec
                  -1);                // never repeat

          m_evConnect.WaitOne();
          timerTimeout.Dispose();

          // client response or error?
          if (m_bConnectTimeout)
          {
            throw new GateNoResponseException("No (understandable) response from server. Timeout.");
          }

          if (m_clientMode == ClientMode.Error)
          {
            throw new GateAuthenticationException(m_frerr.Message);
          }

          if (m_clientMode == ClientMode.Disconnected)
          {
            throw new GateDisconnectedException("Server disconnected");
          }

          if (m_clientMode == ClientMode.Connected)
          {
            m_bConnecting = false;
            m_nlog.Info("OnConnected() {0}", this);
            OnConnected();
          }
        }
      } // end try
      catch (Exception e)
      {
        m_bConnecting = false;
        m_nlog.Trace("m_bDisconnetCalled = {0}", m_bDisconnectCalled);

        if (!m_bDisconnectCalled)
        { // not intended disconnect
          m_nlog.WarnException(e.GetType().ToString(), e);
          OnError(e);
        }

        m_ClearSession();
        lock (this)
        {
          if (m_stream != null) m_stream.Close();
          if (m_tcpClient != null) m_tcpClient.Close();
        }
        m_evDisconnect.Set();

        // if synchronous connect, re-throw
        if (!m_bIsConnectAsync && !m_bDisconnectCalled)
        {
          throw e;
        }
      }

      m_nlog.Trace("Exit");
    } // end method m_Connect()

    private void m_connectTimeout(object state)
    {
      m_nlog.Trace("Enter state = {0}", state);

      m_bConnectTimeout = true;
      m_evConnect.Set();
      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Event that is fired when connection to server is established
    /// </summary>
    public event ConnectedHandle Connected;

    /// <summary>
    /// Method called when this connection is established
    /// </summary>
    protected virtual void OnConnected()
    {
      m_nlog.Trace("Enter");
      if (Connected != null)
      {
        Connected(this);
      }
      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Event that is fired when an error has occured (i.e., a 
    /// network connection is dropped or a command cannot be performed).
    /// An exception detailing the error is included.
    /// </summary>
    public event ErrorHandle Error;

    protected virtual void OnError(Exception ex)
    {
      m_nlog.Trace("Enter ex = {0}", ex);

      m_bOnErrorExecuting = true;
      if (Error != null)
      {
        Error(this, ex);
      }
      m_bOnErrorExecuting = false;

      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// True if connected to server, false otherwise
    /// </summary>
    public virtual bool IsConnected
    {
      get
      {
        lock (this)
        {
          return m_frses != null;
        }
      }
    }


    /// <summary>
    /// Disconnects from server 
    /// </summary>
    public virtual void Disconnect()
    {
      m_nlog.Trace("Enter");

      if (m_bConnecting || IsConnected)
      {
        m_bDisconnectCalled = true;
        m_Disconnect(null);
      }
      m_nlog.Trace("Exit");

    }

    /// <summary>
    /// Asynchronous disconnect method.
    /// Uses thread pool to disconnect.
    /// </summary>
    public virtual void DisconnectAsync()
    {
      m_nlog.Trace("Enter");

      if (m_bConnecting || IsConnected)
      {
        m_bDisconnectCalled = true;
        ThreadPool.QueueUserWorkItem(new WaitCallback(m_Disconnect));
      }
      m_nlog.Trace("Exit");
    }

    private void m_Disconnect(object obj)
    {
      m_nlog.Trace("Enter obj = {0}", obj);

      lock (this)
      {
        m_bConnecting = false;
        if (m_stream != null)
        {
          // make sure all incoming data is processed before closing
          m_stream.Flush();
          m_stream.Close();
          m_tcpClient.Close();
        }
      }

      // if called from on error event -> same thread,
      // don't wait for event to be fired from background thread
      if (!m_bOnErrorExecuting && m_iReadThreadId != Thread.CurrentThread.ManagedThreadId)
      {
        // wait for background thread to leave end read statement in connect()
        // and set event disconnected
        m_evDisconnect.WaitOne();
      }
      m_nlog.Trace("Exit");
    }

    private void m_ClearSession()
    {
      m_nlog.Trace("Enter");

      lock (this)
      {
        m_frses = null;
        m_frerr = null;
      }
      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Event that is fired when server disconnects this client
    /// </summary>
    public event DisconnectedHandle Disconnected;

    protected virtual void OnDisconnected()
    {
      m_nlog.Trace("Enter");

      if (Disconnected != null)
      {
        Disconnected(this);
      }
      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Sends a track point to the server
    /// </summary>
    /// <param name="trackPoint"><see cref="TrackPoint"/> to send</param>    
    public virtual void SendTrackPoint(TrackPoint trackPoint)
    {
      m_nlog.Trace("Enter trackPoint = {0}", trackPoint);

      m_bTrackPointAsync = false;
      m_SendTrackPoint(trackPoint, false);

      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Sends a track point to the server asynchronously
    /// </summary>
    /// <param name="trackPoint"><see cref="TrackPoint"/> to send</param>    
    public virtual void SendTrackPointAsync(TrackPoint trackPoint)
    {
      m_nlog.Trace("Enter trackPoint = {0}", trackPoint);
      m_bTrackPointAsync = true;
      ThreadPool.QueueUserWorkItem(delegate(object o) { m_SendTrackPoint(o, true); }, trackPoint);

      m_nlog.Trace("Exit");
    }

    private void m_SendTrackPoint(object objTrackPoint, bool bAsync)
    {
      m_nlog.Trace("Enter objTrackPoint = {0}", objTrackPoint);

      try
      {
        m_nlog.Info("TrackPoint {0}, Connection {1}", objTrackPoint, this);
        byte[] arrSend = null;

        // send FRWDT only if first time writing to server
        if (m_clientMode == ClientMode.Connected)
        {
          FRWDT frwdt = new FRWDT("NMEA");
          arrSend = frwdt.ToByteArray();

          lock (this)
          {
            m_nlog.Trace("StreamWrite: {0}", frwdt);
            m_stream.Write(arrSend, 0, arrSend.Length);
          }
          m_clientMode = ClientMode.WriteData;
        }

        m_CheckClientMode(ClientMode.WriteData);

        RMC rmc = new RMC((TrackPoint)objTrackPoint);
        arrSend = rmc.ToByteArray();

        lock (this)
        {
          m_nlog.Trace("StreamWrite: {0}", rmc);
          m_stream.Write(arrSend, 0, arrSend.Length);
        }

        OnTrackPointSent((TrackPoint)objTrackPoint);
      }
      catch (Exception e)
      {
        m_nlog.ErrorException(e.GetType().ToString(), e);
        if (bAsync)
        {
          OnError(e);
          OnDisconnected();
        }
        else
        {
          throw;
        }
      }
      m_nlog.Trace("Exit");
    }


    /// <summary>
    /// Event that is fired when a track point is successfully sent to server.
    /// </summary>
    public event TrackPointSentHandle TrackPointSent;

    protected virtual void OnTrackPointSent(TrackPoint trackPoint)
    {
      m_nlog.Trace("Enter trackPoint = {0}", trackPoint);

      if (TrackPointSent != null)
      {
        TrackPointSent(this, trackPoint);
      }

      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Requests track points of another user from upstream server
    /// </summary>
    /// <param name="strUsername">Username to get trackpoint from</param>
    /// <param name="dblInterval">number of seconds to wait between position points</param>
    public virtual void RequestTrackPoints(string strUsername, double dblInterval)
    {
      m_nlog.Trace("Enter strUsername = {0}, dblInterval = {1}", strUsername, dblInterval);

      m_strBuddyUsername = strUsername;
      m_RequestTrackPoints(strUsername, dblInterval);

      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Requests track points of all online buddies
    /// from upstream server
    /// </summary>
    /// <param name="dblInterval">number of seconds to wait between track points/messages</param>
    public virtual void RequestBuddyListTrackPoints(double dblInterval)
    {
      m_nlog.Trace("Enter dblInterval = {0}", dblInterval);
      m_RequestTrackPoints("_buddies", dblInterval);
      m_nlog.Trace("Exit");
    }

    private void m_RequestTrackPoints(string strUsername, double dblInterval)
    {
      m_nlog.Trace("Enter");
      m_nlog.Info("strUsername = {0}, dblInterval = {1}", strUsername, dblInterval);

      if (m_clientMode == ClientMode.WriteData)
      {
        throw new InvalidOperationException("Cannot send and receive data in same WelmeRelClient instance");
      }

      if (m_clientMode == ClientMode.ReadData)
      {
        throw new InvalidOperationException("You must reconnect before a new request can be made");
      }

      if (m_clientMode == ClientMode.Connected)
      {
        m_clientMode = ClientMode.ReadData;
        // send request to server
        FRRDT frRdt = new FRRDT(strUsername, dblInterval);
        byte[] arrSend = frRdt.ToByteArray();
        lock (this)
        {
          m_nlog.Trace("StreamWrite: {0}", frRdt);
          m_stream.Write(arrSend, 0, arrSend.Length);
        }
      }
      else
      {
        throw new InvalidOperationException("Client not connected to server");
      }

      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Gets the respective last track point that was received from the specified user
    /// </summary>
    /// <param name="strUsername">username of interest</param>
    /// <returns><see cref="TrackPoint"/></returns>
    public virtual TrackPoint GetLastTrackPoint(string strUsername)
    {
      m_nlog.Trace("Enter strUsername = {0}", strUsername);
      TrackPoint trackPoint = null;
      lock (m_listTrackPoints)
      {
        trackPoint = (TrackPoint)m_listTrackPoints[strUsername.ToLower()];
      }

      m_nlog.Trace("Exit trackPoint = {0}", trackPoint);
      return trackPoint;
    }

    /// <summary>
    /// Event that is fired when a track point is received from the server
    /// </summary>
    public event TrackPointReceivedHandle TrackPointReceived;

    protected virtual void OnTrackPointReceived(TrackPoint trackPoint, string strUsername)
    {
      m_nlog.Trace("trackPoint = {0}, strUsername = {1}", trackPoint, strUsername);

      if (TrackPointReceived != null)
      {
        TrackPointReceived(this, trackPoint, strUsername);
      }
      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Gets a list of all users that have send track point(s) to this upstream client session
    /// since connection
    /// </summary>
    public virtual string[] ReceiveUsernameList
    {
      get
      {
        string[] arrUsernames = null;
        lock (m_listTrackPoints)
        {
          arrUsernames = new string[m_listUsernames.Count];
          int i = 0;
          foreach (string strUsername in m_listUsernames.Keys)
          {
            arrUsernames[i++] = strUsername;
          }
        }
        return arrUsernames;
      }
    }

    /// <summary>
    /// Sends custom NMEA data sentence to server
    /// </summary>
    /// <param name="sentence">NMEA message</param>
    protected virtual void SendCustomSentence(Sentence sentence)
    {
      m_nlog.Trace("Enter sentence = {0}", sentence);

      if (!IsConnected)
      {
        throw new GateConnectException("Client not connected to server");
      }

      byte[] arrByteData = null;
      lock (this)
      {
        arrByteData = sentence.ToByteArray();
        m_stream.Write(arrByteData, 0, arrByteData.Length);
      }
      m_nlog.Trace("Exit");
    }

    /// <summary>
    /// Sub classed must override if any custom NMEA data is to be recieved
    /// </summary>
    /// <param name="sentence">Sentence not processed by this class,
    /// i.e. custom sentence</param>
    protected virtual void OnCustomNmeaDataReceived(Sentence sentence)
    {
    }


    /// <summary>
    /// Checks if the current client mode is equal to <paramref name="modeExpected"/>
    /// </summary>
    /// <param name="modeExpected">expected mode</param>
    private void m_CheckClientMode(ClientMode modeExpected)
    {
      if (modeExpected == ClientMode.Connected
           || modeExpected == ClientMode.ReadData
           || modeExpected == ClientMode.WriteData)
      {
        if (!IsConnected)
        {
          throw new InvalidOperationException("Client is not connected to server");
        }
      }

      if (modeExpected == ClientMode.ReadData && m_clientMode != ClientMode.ReadData)
      {
        throw new InvalidOperationException("Cannot send and receive data in same WelmeRelClient instance");
      }

      if (modeExpected == ClientMode.WriteData && m_clientMode != ClientMode.WriteData)
      {
        throw new InvalidOperationException("Cannot send and receive data in same WelmeRelClient instance");
      }
    }

    /// <summary>
    /// For debugging presentation purposes
    /// </summary>    
    public override string ToString()
    {
      if (m_strUsername != null && m_strHostname != null)
      {
        return m_strUsername + "@" + m_strHostname + (m_iPort != 30175 ? ":" + m_iPort : "");
      }
      else if (m_strUsername != null)
      {
        return m_strUsername + "@WelmeRelClient";
      }
      return base.ToString();
    }

    /// <summary>
    /// Gets the username used in login
    /// </summary>
    public virtual string Username
    {
      get { return m_strUsername; }
    }

    /// <summary>
    /// Gets the hostname of server
    /// </summary>
    public string Hostname
    {
      get { return m_strHostname; }
    }

    /// <summary>
    /// Gets the port number
    /// </summary>
    public int Port
    {
      get { return m_iPort; }
    }

    /// <summary>
    /// Callback for monitoring socket stream read events
    /// </summary>
    /// <param name="asyncResult"></param>
    private void m_ReadCallback(IAsyncResult asyncResult)
    {
      m_nlog.Trace("Enter");

      try
      {
        int iCount = 0;
        lock (this)
        {
          iCount = m_stream.EndRead(asyncResult);
        }

        // 0 read bytes means connection was closed
        if (iCount == 0)
        {
          throw new ObjectDisposedException("Server closed connection " + m_strHostname);
        }

        // process received data
        m_parser.Write(m_arrReceive, 0, iCount);
        Sentence sentence = null;
        m_iReadThreadId = Thread.CurrentThread.ManagedThreadId;
        while ((sentence = m_parser.NextSentence()) != null)
        {
          m_ProcessSentence(sentence);
        }
        m_iReadThreadId = 0;

        // renew asynchronous read
        lock (this)
        {
          m_stream.BeginRead(m_arrReceive, 0, m_arrReceive.Length,
              new AsyncCallback(m_ReadCallback), null);
        }
      }
      catch (Exception e)
      {
        m_iReadThreadId = 0;
        m_nlog.Trace("Socket closed {0}", this);

        if (IsConnected)
        { // connection dropped of some other reason

          m_nlog.Trace("m_bDisconnetCalled = {0}", m_bDisconnectCalled);
          if (!m_bDisconnectCalled)
          {
            m_nlog.WarnException(e.GetType().ToString(), e);
            OnError(e);   // call this before OnDisconnected
          }

          m_ClearSession();

          m_nlog.Info("OnDisconnected() {0}", this);
          OnDisconnected();
          m_evDisconnect.Set();

          return;
        }
        else
        { // some communication error or unexpected server error
          m_clientMode = ClientMode.Disconnected;
          m_evConnect.Set();
          return;
        }
      }
    }

    /// <summary>
    /// Process a received NMEA sentence
    /// </summary>
    private void m_ProcessSentence(Sentence sentence)
    {
      m_nlog.Trace("Enter sentence = {0}, m_clientMode = {1}", sentence, m_clientMode);

      if (!IsConnected)
      {
        if (FRSES.IsFRSES(sentence))
        {
          lock (this)
          {
            m_frses = new FRSES(sentence);
          }
          m_clientMode = ClientMode.Connected;
          m_evConnect.Set();
          m_nlog.Trace("Login OK {0}", this);
        }
        else if (FRERR.IsFRERR(sentence))
        {
          lock (this)
          {
            m_frerr = new FRERR(sentence);
          }
          m_clientMode = ClientMode.Error;
          m_evConnect.Set();
          m_nlog.Trace("Login ERROR {0}", this);
        }

      }
      else
      {
        if (m_clientMode == ClientMode.Connected)
        {
          // if mode not set it is custom NMEA data
          OnCustomNmeaDataReceived(sentence);
        }
        else if (m_clientMode == ClientMode.ReadData)
        {
          TrackPoint trackPoint = null;
          string strUsername = null;

          if (RMC.IsRMC(sentence))
          {
            RMC rmc = new RMC(sentence);
            trackPoint = new TrackPoint(rmc.Position, rmc.Velocity,
                rmc.UTC);
            strUsername = m_strBuddyUsername;
          }
          else if (FRPOS.IsFRPOS(sentence))
          {
            FRPOS frpos = new FRPOS(sentence);
            trackPoint = new TrackPoint(frpos.Position,
                frpos.Velocity, frpos.UTC);
            strUsername = frpos.Username;
          }
          else
          {
            OnCustomNmeaDataReceived(sentence);
          }

          if (trackPoint != null)
          {
            lock (m_listTrackPoints)
            {
              string strDictionaryKey = strUsername.ToLower();
              m_listTrackPoints.Remove(strDictionaryKey);
              m_listTrackPoints.Add(strDictionaryKey, trackPoint);

              if (!m_listUsernames.Contains(strUsername))
              {
                m_listUsernames.Add(strUsername, null);
              }
            }

            OnTrackPointReceived(trackPoint, strUsername);  // external thread/event queue
            m_nlog.Info("TrackPoint received {0}, {1}", this, trackPoint);
          }
        } // end recieve thread safe
      }
      m_nlog.Trace("Exit");
    } // end m_ProcessSentence()

    /// <summary>
    /// Event that is fired when client is in reading mode and data received from server
    /// </summary>
    public delegate void TrackPointReceivedHandle(WelmeRelClient client, TrackPoint trackPoint,
        string strUsername);
    public delegate void TrackPointSentHandle(WelmeRelClient client, TrackPoint trackPoint);
    public delegate void ConnectedHandle(WelmeRelClient client);
    public delegate void DisconnectedHandle(WelmeRelClient client);
    public delegate void ErrorHandle(WelmeRelClient client, Exception ex);
  }


}
