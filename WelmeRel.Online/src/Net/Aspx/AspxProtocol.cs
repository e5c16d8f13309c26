/*
 * Handles one device HTTP request from start to finish. The subclass parse methods pull the IMEI,
 * username, password and message out of the request. TranslateFromDevice chooses a branch, logs in
 * through the connection and forwards the message. It then sends one text reply through
 * ProtocolToDevice: "OK", or "ERROR " followed by the exception message. The connection must be an
 * AspxConnection, because the AspxConnection property casts it.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using Privitix.Geo;
using NLog;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Configuration;
using Privitix.Directory;

namespace WelmeRel.Online.Net.Aspx
{
	public abstract class AspxProtocol : Protocol
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger(); 
        #region parse methods
		protected abstract string ParseIMEI(HttpRequest request);

		protected abstract string ParseUsername(HttpRequest request);

		protected abstract string ParsePassword(HttpRequest request);

		protected abstract SendMessage ParseGateMessage(HttpRequest request);
        #endregion

		public AspxProtocol(NmeaConnection nmeaConn) : base(nmeaConn)
		{
		}

		/// <summary>
		/// The branches are checked in this order: cmd=test only checks the username and password
		/// and sends nothing. Otherwise an IMEI takes priority over a username and password. With
		/// neither, the request fails. For example, a query with imei, username and pw all present
		/// logs in by IMEI.
		/// </summary>
		public void TranslateFromDevice(HttpRequest request)
		{
			string response = null;
			try
			{				
				string command = request.QueryString["cmd"];
				string imei = this.ParseIMEI(request);

				string username = this.ParseUsername(request);
				string password = this.ParsePassword(request);
				SendMessage sendMessage = null;
				if(command == "test")
				{
					try
					{
						//validates username and password
						this.NmeaConnection.Login(null, username, password);
					}
					catch(Privitix.Directory.DAO.UserNotFoundException)
					{
						//another exception message for a non-existing user. this to not display
						//"Username or password is incorrect" when it's not user related.
						throw new AuthenticationException("Username or password is incorrect");
					}
					response = "OK";
				}
				else if(imei != null || (username != null && password != null))
				{
					// The message is parsed before login, so an exception from parsing reaches the
					// catch below before any login is attempted.
					sendMessage = this.ParseGateMessage(request);
					if(imei != null)
					{
						//authenticate IMEI
						this.NmeaConnection.Login("imei", imei, null);
					}
					else
					{
						//authenticate USERNAME AND PASSWORD
						this.NmeaConnection.Login(null, username, password);
					}                    
					this.AspxConnection.SendCommand(sendMessage);
					response = "OK";
				}
				else
				{
					throw new AuthenticationException("No credentials was found in the request.");
				}
			}
			catch(System.Exception exp)
			{
				// Authentication, device-not-found and authorization failures are logged at Info.
				// Every other exception is logged at Error.
				response = "ERROR "+exp.Message;
				if(exp is AuthenticationException || exp is DeviceNotFoundException || exp is AuthorizationException)
					m_nlog.Info("Response = {0}", response);
				else
					m_nlog.Error("Response = {0}", response);
			}
			finally
			{
				// This runs in finally, so the device gets a reply whether the request succeeded
				// or threw.
				this.AspxConnection.ProtocolToDevice(response);
			}
		}

		protected AspxConnection AspxConnection
		{
			get
			{
				return (AspxConnection)this.NmeaConnection;
			}
		}
	}
}
