/*
 * Serves terminal profiling data to clients once the caller has been authorized for the given
 * application ID. The getters come in hour/day pairs. The server pair asks the terminal server for
 * flushed items through SendCommand, while the web-server pair reads the in-process
 * TerminalProfilingTarget from ProfilerManager. Each getter packs its items with a time span into
 * TerminalData, wrapped under the name "groupedChannels". ResetData clears the server side first
 * and then the local target.
 */
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Profiling;
using Privitix.Serialization;
using Privitix.Web.Services;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;
using WelmeRel.Terminal.Profiler;
using WelmeRel.Terminal.Security;

namespace WelmeRel.Terminal.Service.Profiler
{
    /// <summary>
    /// Facade for the profiler service, handles the 
    /// marshalling of the client requests
    /// </summary>
	public abstract class TerminalProfilerFacade: ServiceFacadeBase
	{
        public SerializationWrapper GetProfilingItemsGroupedByHour(int iApplicationID)
        {
            TerminalAuthorize authorize = new TerminalAuthorize();

            // The rights check runs before any command is sent or any data is read, so a caller
            // who fails it triggers no server traffic and gets an AuthorizationException.
            if (!authorize.Authorize(GetSession(iApplicationID)))
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.
                    EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            // The returned command is wrapped in a FlushList, and the hour and day variants send
            // the same command with the same argument.
            GenericCmd response = this.SendCommand(new TerminalProfileFlushItemsCmdBuilder(true));


            // The span is the only difference between the ByHour and ByDay variants: 60 minutes
            // here, 24 hours in the ByDay method.
            TerminalData tdata = new TerminalData(System.TimeSpan.FromMinutes(60), new FlushList(response));

            return new SerializationWrapper(tdata, "groupedChannels");
        }
        
        public SerializationWrapper GetProfilingItemsGroupedByDay(int iApplicationID)
        { 
            TerminalAuthorize authorize = new TerminalAuthorize();

            if (!authorize.Authorize(GetSession(iApplicationID)))
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.
                    EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            GenericCmd response = SendCommand(new TerminalProfileFlushItemsCmdBuilder(true));
            
            TerminalData tdata = new TerminalData(System.TimeSpan.FromHours(24), new FlushList(response));

            return new SerializationWrapper(tdata, "groupedChannels");
        }

        public SerializationWrapper GetWebServerProfilingItemsGroupedByHour(int iApplicationID)
        {
            TerminalAuthorize authorize = new TerminalAuthorize();

            if (!authorize.Authorize(GetSession(iApplicationID)))
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.
                    EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);


             // These variants read the profiling target held in this process instead of asking the
             // terminal server, so no client connection is opened. The cast throws
             // InvalidCastException if GetTarget returns another type.
             TerminalProfilingTarget target =
                (TerminalProfilingTarget)ProfilerManager.GetTarget(typeof (TerminalProfilingTarget));

            ProfilerManager.Peek(target);
            // FlushData is read only after ProfilerManager.Peek has run on the same target.
            TerminalData tdata = new TerminalData(System.TimeSpan.FromMinutes(60), target.FlushData);

            return new SerializationWrapper(tdata, "groupedChannels");
        }

        public SerializationWrapper GetWebServerProfilingItemsGroupedByDay(int iApplicationID)
        {
            TerminalAuthorize authorize = new TerminalAuthorize();

            if (!authorize.Authorize(GetSession(iApplicationID)))
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.
                    EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);


	        
            TerminalProfilingTarget target =
                (TerminalProfilingTarget)ProfilerManager.GetTarget(typeof(TerminalProfilingTarget));

            ProfilerManager.Peek(target);
            TerminalData tdata = new TerminalData(System.TimeSpan.FromHours(24), target.FlushData);

            return new SerializationWrapper(tdata, "groupedChannels");
        }

        /// <summary>
        /// Sends a command to the WelmeRel server parser
        /// </summary>
        /// <param name="cmd">The WelmeRel command to execute</param>
        /// <returns>The command returned by the terminalserver</returns>
        protected GenericCmd SendCommand(FRCMD cmd)
        {
            // The response stays null unless CmdToServer completes, and since failures are
            // rethrown, a null return only comes from CmdToServer itself.
            GenericCmd response = null;
            WelmeRelClientCmd client = null;

            try
            {
                //Create a new client to be able to send and read a response. 
                client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                // Connects with the fixed "TRUST" mode, using the user name and application ID of
                // the current directory session rather than anything passed to the facade.
                client.Connect("TRUST", 
                    Privitix.Directory.Session.CurrentSession.User.Username, 
                    null, 
                    Privitix.Directory.Session.CurrentSession.ApplicationID);
                response = client.CmdToServer(cmd);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Left open, the trusted connection stays logged in as the user beside his devices' connections.
                if (client != null)
                    client.Disconnect();
            }
            return response;
        }

        internal void ResetData(int iApplicationID)
        {
            TerminalAuthorize authorize = new TerminalAuthorize();

            if (!authorize.Authorize(GetSession(iApplicationID)))
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.
                    EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            // The server reset is sent first. If SendCommand throws, the exception leaves the
            // method before the local target is touched, so the two sides stay unchanged together.
            GenericCmd response = SendCommand(new TerminalProfileTargetResetDataCmdBuilder());

            TerminalProfilingTarget target =
                (TerminalProfilingTarget)ProfilerManager.GetTarget(typeof(TerminalProfilingTarget));

            // The local web-server profiling target is cleared as well, so the web-server variants
            // also start from empty afterwards.
            target.Reset();
        }
    }
}
