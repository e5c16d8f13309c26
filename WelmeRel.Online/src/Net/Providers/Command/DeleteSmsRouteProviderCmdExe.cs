/*
 * Deletes an SMS route provider named by the command's first parameter, and all of the work
 * happens in Commit. Inside one AutoTransaction it takes the provider out of the running service's
 * provider manager and marks its record deleted. It then asks the server to clean up after that
 * provider through a direct client connection, and only after that commits the base command and
 * the transaction.
 */
using Privitix.Nmea;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Command;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Deletes an sms route provider
    /// </summary>
    [Privitix.Reflection.Loadable(
     Installable = true,
     Description = "Deletes an sms route provider")]
    public class DeleteSmsRouteProviderCmdExe : SystemCmd
    {
        /// <summary>
        /// Commit makes no further permission check, so this is the only privilege gate on deletion
        /// in this class.
        /// </summary>
        public override void Begin()
        {
            this.AssertApplicationPrivileges(new string[] {"_SiteAdminUILogin"});
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Nothing to do
        }

        public override void Rollback()
        {
            // Nothing to do
        }

        public override void Commit()
        {
            int providerID = 0;

            // Unregister sms route-provider with NmeaServiceApp
            NmeaServiceApplication nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

            using (Privitix.DAO.AutoTransaction at = new Privitix.DAO.AutoTransaction())
            {
                // Parameter 0 must parse as an int, because a non-numeric value makes int.Parse
                // throw before the provider is unregistered or any record is written.
                providerID = int.Parse(FRCMD.GetParameter(0));

                // Disable in NSA.
                nsa.ProviderManager.UnregisterProvider(providerID);

                // Flag for delete.
                SmsRouteProvider sp = Privitix.DAO.BOItem.CreateBoItem("message_provider", "msg_prov_id", providerID) as SmsRouteProvider;
                sp.Deleted = true;
                sp.Update();

                // Remove unused device msisdn entries.
                CleanupSmsRouteProvider(providerID);

                // base.Commit is called while the AutoTransaction is still open, so its work falls
                // inside the same using block as the delete flag and the cleanup.
                base.Commit();

                // Removal now commited
                at.Commit();
            }
        }

        public override string Name
        {
            get { return "_DeleteSmsRouteProvider"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        /// <summary>
        /// Trigger a cleanup of the given sms route-provider
        /// </summary>
        protected virtual void CleanupSmsRouteProvider(int iProviderID)
        {
            GateUser bgUser1 = new GateUser();
            bgUser1.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);

            Device bgDevice1 = new Device();
            bgDevice1.LoadByNameAndOwner("_BACKGROUND", bgUser1);

            // The route targets the "_BACKGROUND" device owned by the command user, over tcp, for
            // the current session's application, and the cleanup command is sent with this route.
            ROUTE r1 = new ROUTE("device", bgDevice1.ID.ToString(), "tcp", Privitix.Directory.Session.CurrentSession.ApplicationID);

            Direct.WelmeRelClientDirect clientTemp = new Direct.WelmeRelClientDirect();
            clientTemp.Connect(Privitix.Directory.Session.CurrentSession.User as GateUser);
            clientTemp.CmdToServer(new CleanupSmsRouteProviderCmdBuilder(iProviderID, r1));
            clientTemp.Disconnect();
        }
    }
}
