/*
 * Exposes device command operations as SOAP web methods that hand off to a command facade built
 * from the caller's encrypted session ID. Each method runs inside a Profile scope and logs the
 * call with the session ID masked. Any exception is turned into an XML error document rather than
 * a SOAP fault, so every method returns an XmlDocument. Disposing the service ends the directory
 * session round trip.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Xml;
using Privitix.Web.Services.Soap;
using NLog;
using SoapException = System.Web.Services.Protocols.SoapException;
using Privitix.Directory;
using Privitix.Profiling;
using System.IO;

namespace WelmeRel.Directory.Service.soap
{
	/// <summary>
	/// SOAP service for device commands
	/// </summary>
	[WebService(Namespace="http://welmerel.com/services/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	public class Command : System.Web.Services.WebService
	{
		#region Field(s)

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Built from the session ID of the first call on this service instance and reused by later
		/// calls on it, whatever session ID they pass.
		/// </summary>
		private CommandFacade m_CommandBase = null;

		#endregion

		#region Method(s)

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs only on explicit disposal and ends the directory session round trip before
                // the base class disposes.
                Privitix.Directory.Session.EndSessionRoundTrip();
            }
            base.Dispose(disposing);
        }

        protected CommandFacade GetCommandService(string strEncSessionID)
		{
			if (m_CommandBase == null)
			{
				m_CommandBase = new SoapCommandFacade(strEncSessionID);
			}
			return m_CommandBase;
		}

        [WebMethod]
        public XmlDocument GetCommandsByDevice(string strSessionID, int iApplicationID, int iDeviceID)
        {
            // The profile scope encloses the logging and the try block, so timings include failed
            // calls, and it ends when the using block exits.
            using (new Profile("GetCommandsByDevice"))
            {
            m_nlog.Info("SOAP.ExecuteOutgoingCommandWithArgs(strSessionID: {0}, iApplicationID: {1}, iDeviceID: {2})", "***", iApplicationID, iDeviceID);
			
            try
			{
				// The facade's result is wrapped in an XmlResponse, and its XML document is
				// returned to the SOAP caller.
				return XmlResponse.Create(GetCommandService(strSessionID).GetCommandsByDevice(iApplicationID, iDeviceID)).ResponseXml;
			}
			catch (Exception ex)
			{
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error(ex.Message);
				// After the full exception and its message are logged, the caller receives an XML
				// response built from the exception.
				return XmlResponse.Create(ex).ResponseXml;
			}
        }
        }

		/// <summary>
		/// Executes a outgoing command
		/// </summary>
		/// <param name="strSessionID"></param>
		/// <param name="iApplicationID"></param>
		/// <param name="iDeviceID"></param>
		/// <param name="strCommandName">The name of the command to execute</param>
		/// <returns></returns>
		[WebMethod]
		public XmlDocument ExecuteOutgoingCommand(string strSessionID, int iApplicationID, int iDeviceID, string strCommandName)
		{
            using (new Profile("ExecuteOutgoingCommand"))
            {
                m_nlog.Info("SOAP.ExecuteOutgoingCommand(strSessionID: {0}, iApplicationID: {1}, iDeviceID: {2}, strCommandName: {3})", "***", iApplicationID, iDeviceID, strCommandName);
				
			try
			{
				GetCommandService(strSessionID).ExecuteOutgoingCommand(iApplicationID, iDeviceID, strCommandName);
				// Success carries no data, only an OK response.
				return XmlResponse.Create("OK", "OK").ResponseXml;
			}
			catch (Exception ex)
			{
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error(ex.Message);
				return XmlResponse.Create(ex).ResponseXml;
			}
        }
		}

		/// <summary>
		/// Executes a outgoing command
		/// </summary>
		/// <param name="strSessionID"></param>
		/// <param name="iApplicationID"></param>
		/// <param name="iDeviceID"></param>
		/// <param name="strCommand">The name of the command to execute PLUS arguments that are 
		/// specified within "[]" after the command name</param>
		/// <returns></returns>
		[WebMethod]
		public XmlDocument ExecuteOutgoingCommandWithArgs(string strSessionID, int iApplicationID, int iDeviceID, string strCommand)
		{
            using (new Profile("ExecuteOutgoingCommandWithArgs"))
            {
                m_nlog.Info("SOAP.ExecuteOutgoingCommandWithArgs(strSessionID: {0}, iApplicationID: {1}, iDeviceID: {2}, strCommand: {3})", "***", iApplicationID, iDeviceID, strCommand);
				
			try
			{
				// The whole string, name and bracketed arguments together, goes to the facade as
				// one value.
				GetCommandService(strSessionID).ExecuteOutgoingCommandWithArgs(iApplicationID, iDeviceID, strCommand);
				return XmlResponse.Create("OK", "OK").ResponseXml;
			}
			catch (Exception ex)
			{
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error(ex.Message);
                return XmlResponse.Create(ex).ResponseXml;
            }
		}
		}

		#endregion

        /// <summary>
        /// Calls ProfilerManager.Profile in the constructor and EndProfile in Dispose on the Soap
        /// channel, labelling entries as Command.&lt;method&gt;. A using block around one web
        /// method therefore brackets exactly that call.
        /// </summary>
        class Profile : IDisposable
        {
            string _strChannel = "Soap";
            public Profile(string strLabel) { ProfilerManager.Profile(_strChannel, "Command." + strLabel); }
            public void Dispose() { ProfilerManager.EndProfile(_strChannel); }
        }
	}
}
