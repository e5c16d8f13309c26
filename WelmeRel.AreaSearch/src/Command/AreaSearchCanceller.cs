using Privitix.Directory;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;

namespace WelmeRel.AreaSearch.Command
{
	public abstract class AreaSearchCanceller
	{
		/// <summary>
		/// Sends an abort for every unfinished search of the current session's user that has a
		/// saved device and command, using the system account.
		/// </summary>
		public static void CancelUserAppSearches()
		{
            // Connected only for an abort to send: inside the gateway (the start command's executor) a TCP login to
            // the gateway itself can be queued behind the very connection worker that waits for it.
            WelmeRelClientCmd client = null;

            AreaSearchReader reader = new AreaSearchReader();
            foreach (AreaSearchQuery query in reader.GetUserQueries(Session.CurrentSession.ApplicationID,
                Session.CurrentSession.UserID))
            {
                if (!reader.GetQueryStatus(query.QueryId).Done)
                {
                    int iDeviceId, iCmdQueueOutId;

                    // A query with no saved device and command is skipped, since there is nothing
                    // to abort.
                    if (reader.GetDeviceAndCmd(query.QueryId, out iDeviceId, out iCmdQueueOutId))
                    {
                        CmdQueueCmdAbortCmdBuilder cmdAbort =
                            new CmdQueueCmdAbortCmdBuilder(iDeviceId, iCmdQueueOutId);
                        if (client == null)
                        {
                            client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                            client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                        }
                        client.CmdToServer(cmdAbort);
                    }
                }
            }
            if (client != null)
                client.Disconnect();
		}
	}
}
