using System;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;

using NLog;

using Privitix.Directory;
using Privitix.Nmea;
using Privitix.DAO;

namespace WelmeRel.Online.Net.Tcp
{
	/// <summary>
	/// Class that represents a connection to a remote client
	/// </summary>
	public class WelmeRelTcpConnection : TcpConnection
	{
		private bool _bTrusted = false;
		
		private bool _bImeiAuthenticated = false;

		private FRLIN	_frlin = null;

		#region Constructors

		public WelmeRelTcpConnection(Socket socket) : base(socket)
		{
		}
		#endregion

		protected override Protocol CreateProtocol()
		{
			return new WelmeRelTcpProtocol(this);
		}

		public override void WelmeRelToDevice(byte[] arrData)
		{
			ProtocolToDevice(arrData);
		}

		/// <summary>Authenticates the provided credentials
		/// </summary>
		/// <param name="strDomain">Not used at the moment</param>
		/// <param name="strUsername">The username</param>
		/// <param name="strPassword">The password for the user</param>
		/// <returns>Returns the GateUser object if successful. Throws an appropriate access denied exception otherwise.</returns>
		protected override void DoLogin(string strDomain, string strUsername, string strPassword, GateUser gateUser)
		{

            // test special access for _SYSTEM for local connections only
            if (Socket != null)
            {
                string strClientAddress = this.Socket.RemoteEndPoint.ToString();
                string strServerAddress = this.Socket.LocalEndPoint.ToString();
                strClientAddress = strClientAddress.Substring(0, strClientAddress.LastIndexOf(':'));
                strServerAddress = strServerAddress.Substring(0, strServerAddress.LastIndexOf(':'));
                if (strClientAddress != strServerAddress)
                {
                    if (strUsername == User.SYSTEM_USERNAME)
                        throw new AuthenticationException("_SYSTEM user login can only be used from same IP address");
                }
                else
                {
                    // On the same address, _SYSTEM or the "TRUST" domain (any case) logs in
                    // without a password check, passing the resolved user with null credentials.
                    if (strUsername == User.SYSTEM_USERNAME || string.Compare("TRUST", strDomain, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        DAOFactory.BlockRoundTrip = false;
                        GateUser result = null;
                        if (strUsername == User.SYSTEM_USERNAME)
                        {
                            result = new WelmeRel.Online.Directory.SystemUser();
                        }
                        else
                        {
                            result = new GateUser();
                            result.LoadByUsername(strUsername);
                        }
                        // Set before base.DoLogin, so the check below skips the normal credential
                        // login.
                        _bTrusted = true;
                        base.DoLogin(null, null, null, result); 
                    }
                }
            }

            if (!_bTrusted)
                base.DoLogin(strDomain, strUsername, strPassword, gateUser);
			// The IMEI flag is set on either path; it changes pooling, restart and Equals.
			if (string.Compare("imei", strDomain, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				_bImeiAuthenticated = true;
        }

        /// <summary>
        /// Performs round trip between Gate and gateway for normal connections but blocks the roundtrip if the connection is trusted.
        /// </summary>
        public override void StartConnectionRoundTrip()
        {
            if (TrustedConnection)
            {
                // Trusted connections clear BlockRoundTrip before the base round trip starts.
                DAOFactory.BlockRoundTrip = false; 
            }
            base.StartConnectionRoundTrip();
        }

		public override bool TrustedConnection
		{
			get
			{
				return _bTrusted;
			}
		}
		
		internal FRLIN FRLIN
		{
			set
			{
				_frlin = value;
			}
		}

        #region Pooled Connections

        /// <summary>
        /// Override to restart the pooled connection with the new connection
        /// </summary>
        /// <param name="conn"></param>
        public override bool RestartPooledConnection(TcpConnection connNew, byte[] arrData)
        {
			bool bResult = true;
			NmeaServiceApplication instance = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
			// A non-IMEI connection restarts only while the router has not started, with a nonzero
			// ApplicationID, and when the new connection's FRLIN credentials load a user.
			if (!_bImeiAuthenticated)
			{
				// Special case, gate operation console that need to connect early during startup of WelmeRel.
				if (bResult && instance.NmeaRouterStarted == true)
				{
					bResult = false;
				}
				if (bResult && Session.ApplicationID == 0)
				{
					bResult = false;
				}
				if (bResult)
				{
					try
					{
						WelmeRelTcpConnection pooledconnection = connNew as WelmeRelTcpConnection;
						User u = new User();
						u.LoadByUsernameAndPassword(pooledconnection._frlin.Username, pooledconnection._frlin.Password);
					}
					catch (Exception ex)
					{
						// Any failure loading the user refuses the restart instead of propagating.
						bResult = false;
					}
				}
			}

			if (bResult)
			{
				// The base restart runs only after every check above has passed.
				if (!base.RestartPooledConnection(connNew, arrData))
					bResult = false;
			}
			return bResult;
        }


        /// <summary>
        /// Override to pool connections
        /// </summary>
        public override bool PoolConnection
        {
            get
            {
				bool result = false;
				// A connection without a session is always pooled.
				if (Session == null)
					result = true;
				else
				{
					// Special case, gate operation console that need to connect early during startup of WelmeRel.
					NmeaServiceApplication instance = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
					// After the router starts, non-IMEI connections are never pooled; otherwise
					// only untrusted ones with a nonzero ApplicationID are.
					if (_bImeiAuthenticated == false && instance.NmeaRouterStarted == true)
					{
						result = false;
					}
					else if (TrustedConnection == false && Session.ApplicationID != 0)
						result = true;
				}
				return result;
            }
        }

		#endregion

		/// <summary>
        /// Override to handle equals for pooled connection
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            bool result = false;
			// IMEI connections match a string equal to the device IMEI, ignoring case.
			if (_bImeiAuthenticated && obj != null && typeof(string) == obj.GetType() && Device != null && Device.IMEI != null)
			{
				result = (string.Compare(obj.ToString(), Device.IMEI, true, System.Globalization.CultureInfo.InvariantCulture) == 0);
			}
			else if (TrustedConnection == false && _bImeiAuthenticated == false && obj != null && typeof(string) == obj.GetType() &&
                this.GateUser != null && this.GateUser.Username != null)
            {
                // Untrusted, non-IMEI connections match by username, ignoring case; everything
                // else uses base equality.
                result = (string.Compare(obj.ToString(), this.GateUser.Username, true, System.Globalization.CultureInfo.InvariantCulture) == 0);
            }
            else
            {
                result = base.Equals(obj);
            }
            return result;
        }

        /// <summary>
        /// Get the hashcode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return (Device != null && Device.IMEI != null ? Device.IMEI.GetHashCode() : base.GetHashCode());
        }
    }
}
