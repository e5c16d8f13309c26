/*
 * Moves an SMS route provider one step up or down in execution order by swapping ExecutionOrder
 * values with the neighbouring chain that a ProviderBagReader reports. ProviderID and Direction
 * arrive as named sentences. Commit loads both providers as business objects of the type their
 * bags name, unregisters them from the provider manager and writes the swapped orders in one
 * transaction. In finally it re-registers each one whose unregister call returned true.
 */
using System;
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
     Description = "Swaps the execution order of providers.")]
    public class SwapSmsRouteProvidersCmdExe : SystemCmd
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
            ProviderBag bag1 = null;
            ProviderBag bag2 = null;
            bool needRestore1 = false;
            bool needRestore2 = false;

            try
            {
                ProviderBagReader reader = new ProviderBagReader();
                // Null when the reader finds no provider with this instance ID, and in that case
                // nothing changes and base.Commit still runs.
                bag1 = reader.GetByInstanceID(m_iProviderID);

                if (bag1 != null)
                {
                    // The object type comes from the bag's BoType. A type that is not an
                    // SmsRouteProvider fails the cast, and the catch wraps that as a
                    // GateCmdException.
                    SmsRouteProvider srp1 = (SmsRouteProvider)Privitix.DAO.BOBase.CreateObject(bag1.BoType);
                    srp1.LoadByID(bag1.ID);

                    //Get the chain to swap order with.
                    if (m_strDirection.Equals("MoveUp", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The neighbour is chosen by the reader from the current ExecutionOrder,
                        // not by list position. A null result, or a direction other than MoveUp or
                        // MoveDown, leaves bag2 null and skips the swap.
                        bag2 = reader.GetPreviousChain(srp1.ExecutionOrder);
                    }
                    else if (m_strDirection.Equals("MoveDown", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bag2 = reader.GetNextChain(srp1.ExecutionOrder);
                    }

                    if (bag2 != null)
                    {
                        SmsRouteProvider srp2 = (SmsRouteProvider)Privitix.DAO.BOBase.CreateObject(bag2.BoType);
                        srp2.LoadByID(bag2.ID);

                        //Unregister
                        needRestore1 = nsa.ProviderManager.UnregisterProvider(srp1.ID);
                        needRestore2 = nsa.ProviderManager.UnregisterProvider(srp2.ID);

                        //Swap!
                        using (Privitix.DAO.AutoTransaction at = new Privitix.DAO.AutoTransaction())
                        {
                            //Swap!.				
                            int temp = srp1.ExecutionOrder;
                            // Orders 2 and 4 become 4 and 2, and both updates are inside the
                            // transaction that at.Commit completes.
                            srp1.ExecutionOrder = srp2.ExecutionOrder;
                            srp1.Update();

                            srp2.ExecutionOrder = temp;
                            srp2.Update();

                            //Finished.
                            at.Commit();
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
                if (bag1 != null && bag1.ID > 0 && needRestore1)
                {
                    // bag1.ID and bag2.ID are the IDs passed to LoadByID above, and each is
                    // re-registered only if its unregister call returned true.
                    nsa.ProviderManager.RegisterProvider(bag1.ID);
                }
                if (bag2 != null && bag2.ID > 0 && needRestore2)
                {
                    nsa.ProviderManager.RegisterProvider( bag2.ID );
                }
            }

            // Reached only when no exception escaped, and after any re-registration.
            base.Commit();
        }

        public override string Name
        {
            get { return "_SwapSmsRouteProviders"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
