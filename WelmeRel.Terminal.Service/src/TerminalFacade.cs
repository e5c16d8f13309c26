/*
 * Each public operation first checks the caller's session for the given application ID with
 * TerminalAuthorize. It then forwards to TerminalClient or to a per-call queue reader and returns
 * either a tagged SerializationWrapper or the literal "OK". Which session is checked is decided by
 * the subclass's session ID (JsonTerminalFacade reads it from the request cookie). SendCommand
 * differs: it opens its own NMEA TCP connection for one command under Session.CurrentSession and
 * closes it afterwards. The class holds no fields, so calls share no state here.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using WelmeRel.Client;
using WelmeRel.Online.Command;
using WelmeRel.Terminal.Security;
using Privitix.Directory.Security;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Serialization;
using Privitix.Web.Services;
using Privitix.Message;
using Privitix.Directory;
using WelmeRel.Online.Configuration;
using Privitix;

namespace WelmeRel.Terminal.Service
{
    /// <copybrief>
    /// Contains operations for obtaining terminal information.
    /// </copybrief>
    /// <seealso cref="TerminalClient"/>
    public abstract class TerminalFacade : ServiceFacadeBase
    {
        /// <copybrief>
        /// This method gets a list of messages from the queue on the terminal server
        /// </copybrief>
        ///
        /// <copydetails cref="TerminalClient.GetMessageList"/>
        /// <seealso saved="false" cref="TerminalClient.GetMessageList"/>
        public SerializationWrapper GetMessageList(int iApplicationID, long lngID, string strType, DateTime dtLastUpdate)
        {
            TerminalAuthorize oAuth = new TerminalAuthorize();

            // Authorization runs before any server or queue access; on failure the exception ends
            // the call, so nothing reaches TerminalClient.
            if (!oAuth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            var oList = TerminalClient.GetMessageList(lngID, strType, dtLastUpdate);

            // Terminal-server results are tagged "terminal", while the device queue methods below
            // use "queue".
            return new SerializationWrapper(oList, "terminal");
        }

        /// <copybrief>
        /// This method adds a message to the terminal server
        /// </copybrief>
        ///
        /// <copydetails cref="TerminalClient.SendMessage"/>
        /// <seealso saved="false" cref="TerminalClient.SendMessage"/>
        public string SendMessage(int iApplicationID, long lngID, string strType, string strTransport, string strData)
        {
            TerminalAuthorize oAuth = new TerminalAuthorize();

            if (!oAuth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            TerminalClient.SendMessage(lngID, strType, strTransport, strData);

            // "OK" only means TerminalClient.SendMessage returned without throwing; any failure
            // reaches the caller as an exception instead.
            return "OK";
        }

        /// <copybrief>
        /// This method disconnects the terminal connection
        /// </copybrief>
        ///
        /// <copydetails cref="TerminalClient.DisconnectTerminalSession"/>
        /// <seealso saved="false" cref="TerminalClient.DisconnectTerminalSession"/>
        public string DisconnectTerminalSession(int iApplicationID, long lngID)
        {
            TerminalAuthorize oAuth = new TerminalAuthorize();

            if (!oAuth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            TerminalClient.DisconnectTerminalSession(lngID);

            // As with SendMessage, "OK" is returned only after the disconnect call completes
            // without an exception.
            return "OK";
        }

        /// <copybrief>
        /// Get a device's command queue
        /// </copybrief>
        ///
        /// <copydetails cref="CmdQueueItemReader.GetQueueListByDevice"/>
        /// <seealso saved="false" cref="CmdQueueItemReader.GetQueueListByDevice"/>
        public SerializationWrapper GetCommandQueue(int iApplicationID, int iDeviceID)
        {
            TerminalAuthorize oAuth = new TerminalAuthorize();

            if (!oAuth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // A new reader is created on every call, so no reader state carries over between
            // requests.
            CmdQueueItemReader oReader = new CmdQueueItemReader();

            IEnumerable<CmdQueueItemBag> oList = oReader.GetQueueListByDevice(iDeviceID);

            // Tagged "queue", the same tag GetSmsQueue uses for its provider-message list.
            return new SerializationWrapper(oList, "queue");
        }

        /// <copybrief>
        /// Get a device's SMS queue
        /// </copybrief>
        ///
        /// <copydetails cref="ProviderMessageReader.GetQueueListByDevice"/>
        /// <seealso saved="false" cref="ProviderMessageReader.GetQueueListByDevice"/>
        public SerializationWrapper GetSmsQueue(int iApplicationID, int iDeviceID)
        {
            TerminalAuthorize oAuth = new TerminalAuthorize();

            if (!oAuth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ProviderMessageReader oReader = new ProviderMessageReader();
            // Same pattern as GetCommandQueue, but it reads ProviderMessageBag items from
            // ProviderMessageReader.
            IEnumerable<ProviderMessageBag> list = oReader.GetQueueListByDevice(iDeviceID);

            return new SerializationWrapper(list, "queue");
        }

        /// <copybrief>
        /// Get the list of terminal sessions
        /// </copybrief>
        ///
        /// <copydetails cref="TerminalClient.GetSessionList"/>
        /// <seealso saved="false" cref="TerminalClient.GetSessionList"/>
        public SerializationWrapper GetSessionList(int iApplicationID,DateTime dtLastUsed, bool bIncludeAuthenticated)
        {
            TerminalAuthorize oAuth = new TerminalAuthorize();

            if (!oAuth.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Copying into a List enumerates the session sequence here, inside the authorized
            // call, rather than later during serialization.
            List<TerminalSessionBag> list = new List<TerminalSessionBag>(TerminalClient.GetSessionList(dtLastUsed, bIncludeAuthenticated));

            return new SerializationWrapper(list, "terminal");
        }

        /// <summary>
        /// Sends one command over a short-lived connection and returns the server's reply. There is
        /// no application ID parameter and no TerminalAuthorize check; identity comes from
        /// Session.CurrentSession.
        /// </summary>
        protected GenericCmd SendCommand(FRCMD cmd)
        {
            // Stays null unless CmdToServer returns.
            GenericCmd oRetM = null;
            // Declared outside the try so the finally block can reach it; it is still null if the
            // constructor throws, hence the null check below.
            WelmeRelClientCmd CmdClient = null;

            try
            {
                // Host and port come from ServerCapabilities on every call, so each command opens
                // its own connection.
                CmdClient = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());

                // Passes the current session's user name and application ID; the third argument is
                // null.
                CmdClient.Connect("TRUST", Session.CurrentSession.User.Username, null, Session.CurrentSession.ApplicationID);
               
                oRetM = CmdClient.CmdToServer(cmd);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Disconnect runs whether the command succeeded or threw, so no connection
                // outlives the call.
                if (CmdClient != null)
                    CmdClient.Disconnect();
            }
                     
            return oRetM;
        }
    }
}
