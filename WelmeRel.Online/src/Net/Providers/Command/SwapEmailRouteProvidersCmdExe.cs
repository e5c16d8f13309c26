/*
 * Moves an email route provider one place up or down by swapping its ExecutionOrder with the
 * provider next to it in the list the provider manager returns. ProviderID and Direction arrive as
 * named sentences. Commit takes both providers out of the manager and writes the two swapped
 * orders in one transaction. In finally it re-registers each provider whose unregister call
 * returned true, even when the update fails. An unknown ID, a direction other than MoveUp or
 * MoveDown, or a move past either end of the list changes nothing.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Command;
using NLog;
using WelmeRel.Online.Notification;
using System.Net.Sockets;

namespace WelmeRel.Online.Net.Providers.Command
{
    [Privitix.Reflection.Loadable(
     Installable = true,
     Description = "Swaps the execution order of email providers.")]
    public class SwapEmailRouteProvidersCmdExe : SystemCmd
    {
        /// <summary>
        /// The log used to intermediate warnings errors etc...
        /// </summary>
        static private Logger m_nlog = LogManager.GetCurrentClassLogger();


        private int m_iProviderID = 0;											// provider id
        private string m_strDirection = null;									// order direction


        public override void Begin()
        {
            // Nothing to do
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frv1 = new FRVAL(sentence);

                if (frv1.IsName("ProviderID"))
                {
                    m_iProviderID = (int)FRVAL.ToValue(frv1.Value, typeof(int));
                }

                if (frv1.IsName("Direction"))
                {
                    m_strDirection = frv1.Value;
                }
            }
        }

        public override void Rollback()
        {
            // Nothing to do
        }

        public override void Commit()
        {
            NmeaServiceApplication nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

            EmailRouteProvider erpCurrent = null;
            EmailRouteProvider erpTarget = null;
            bool needRestoreCurrent = false;
            bool needRestoreTarget = false;

            try
            {
                //Get all installed email providers.
                List<EmailRouteProvider> installedERP = nsa.ProviderManager.GetEmailRouteProviderInformation(false);

                //Get the requested provider	
                erpCurrent = installedERP.Find(delegate(EmailRouteProvider erp) { return erp.ID == this.m_iProviderID; });

                if (erpCurrent != null)
                {
                    //Get index of the provider with this order.
                    int currentIndex = installedERP.FindIndex(delegate(EmailRouteProvider erp) { return erp.ExecutionOrder == erpCurrent.ExecutionOrder; });

                    if (currentIndex >= 0)
                    {
                        //Get the requested provider to swap order with
                        if (this.m_strDirection.Equals("MoveUp", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // With three providers at indexes 0 to 2, MoveUp from index 0 or
                            // MoveDown from index 2 leaves erpTarget null, so nothing is
                            // unregistered or written.
                            erpTarget = currentIndex == 0 ? null : installedERP[currentIndex - 1];
                        }
                        else if (this.m_strDirection.Equals("MoveDown", StringComparison.InvariantCultureIgnoreCase))
                        {
                            erpTarget = currentIndex == installedERP.Count - 1? null : installedERP[currentIndex + 1];
                        }

                        if (erpTarget != null)
                        {
                            //Unregister first
                            needRestoreCurrent = nsa.ProviderManager.UnregisterProvider(erpCurrent.ID);
                            // Both providers leave the manager before their rows change, and the
                            // returned flags decide which ones the finally block puts back.
                            needRestoreTarget = nsa.ProviderManager.UnregisterProvider(erpTarget.ID);

                            using (Privitix.DAO.AutoTransaction at = new Privitix.DAO.AutoTransaction())
                            {
                                //Swap!.				
                                int temp = erpCurrent.ExecutionOrder;
                                // If the current order is 5 and the target order is 3, they end as
                                // 3 and 5; both updates share the transaction that at.Commit
                                // completes.
                                erpCurrent.ExecutionOrder = erpTarget.ExecutionOrder;
                                erpCurrent.Update();

                                erpTarget.ExecutionOrder = temp;
                                erpTarget.Update();

                                //Finished.
                                at.Commit();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw new GateCmdException(e.Message, e);
            }
            finally
            {
                //Restore provider..
                if (erpCurrent != null && erpCurrent.ID > 0 && needRestoreCurrent)
                {
                    nsa.ProviderManager.RegisterProvider(erpCurrent.ID);
                }
                if (erpTarget != null && erpTarget.ID > 0 && needRestoreTarget)
                {
                    nsa.ProviderManager.RegisterProvider(erpTarget.ID);
                }
            }

            // Reached only when no exception escaped, and only after both providers are back in
            // the manager.
            base.Commit();
        }

        public override string Name
        {
            get { return "_SwapEmailRouteProviders"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
