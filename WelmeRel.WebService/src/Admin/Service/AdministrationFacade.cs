using System;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;

using WelmeRel.Online;

namespace WelmeRel.Admin.Service
{
	/// <summary>
	/// The purpose of this class is to move business logic out of the ASP.NET webservice.
	/// Both .NET- and Site Admin uses this class
	/// </summary>
	public abstract class AdministrationFacade : Privitix.Web.Services.ServiceFacadeBase
	{
		protected NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		#region Functions

		/// <summary>
		/// Asks the server to clear its authentication cache
		/// </summary>
		protected void ResetNmeaSessionCache()
		{
			try
			{				
				// Any failure to reach the server or run the command is logged and swallowed, so
				// callers never get an exception from this method.
				CmdToServer(new Cache(new AuthenticationManager(), ICacheAction.Clear, null));
				return;	
			}
			catch (Exception e)
			{	
				m_logger.ErrorException(e.GetType().ToString(), e);
			}
		}

		/// <summary>
		/// Sends a command to SP server
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		protected Privitix.Nmea.Command.GenericCmd CmdToServer(FRCMD cmd)
		{			
			// Each command opens its own trusted connection and closes it once the reply arrives.
			WelmeRel.Online.Net.Tcp.WelmeRelClientTrust client = new WelmeRel.Online.Net.Tcp.WelmeRelClientTrust();

			//Connect to the server
			client.ConnectTrusted();
		
			//Send a command to the server 
			Privitix.Nmea.Command.GenericCmd gcRes = client.CmdToServer(cmd);

			//Disconnect from the server		
			client.Disconnect();

			return gcRes;
		}

		#endregion
	}
}
