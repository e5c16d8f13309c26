/*
 * Runs the "_InitiateAccumulator" command, which resets one accumulator to a given starting value
 * and time. DoProcessSentence gathers the AccumulatorID, Value and TimeStamp parameters into
 * fields, so every sentence must be processed before Commit reads them. Commit loads the
 * accumulator, checks that the caller may edit its owning user, and stops the AccumulatorManager
 * on each incoming connection of that user's devices. It then deletes the stored data,
 * re-initiates the accumulator while reporting progress, and drops those connections. If no
 * accumulator has the given ID, only base.Commit runs.
 */
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Nmea;
using System;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Command.Outgoing;
using System.Globalization;

namespace WelmeRel.Online.Accumulator.Command
{
    [Loadable(Installable = true, Description = "Initiate Accumulator")]
    public class InitiateAccumulatorCmdExe : OutgoingSystemCmd
    {
        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        public override void Begin()
        {
        }

        int m_iAccumulatorID;
        double m_dblValue;
        DateTime m_dtTime;

        /// <summary>
        /// Sentences that are not FRVAL, and FRVAL names other than the three below, are ignored; a
        /// field that never arrives keeps its default value.
        /// </summary>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (Privitix.Nmea.FRVAL.IsFRVAL(sentence))
            {
                Privitix.Nmea.FRVAL val = new Privitix.Nmea.FRVAL(sentence);
                if (val.IsName("AccumulatorID"))
                {
                    // int.Parse throws if the text is not a plain integer.
                    m_iAccumulatorID = int.Parse(val.Value);
                }
                else if (val.IsName("Value"))
                {
                    // The invariant culture means "1.5" is read as 1.5 whatever the server's
                    // locale is.
                    m_dblValue = double.Parse(val.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                else if (val.IsName("TimeStamp"))
                {
                    m_dtTime = (DateTime)Privitix.Nmea.FRVAL.ToValue(val.Value, typeof(DateTime));
                }
            }
        }

        public override void Rollback()
        {
        }

        public override void Commit()
        {
            AccumulatorReader ar = new AccumulatorReader();
            Accumulator accumulator = ar.GetID(m_iAccumulatorID);
            if (accumulator != null)
            {
                AccumulatorCmdAuth.AssertMayEditUser(accumulator.UserID);
                DeviceReader dr = new DeviceReader();

                // Each DeviceBag owned by the user becomes a Device loaded by its ID. The list is
                // built once, so the stop step and the disconnect step walk the same devices.
                List<Device> devices = new List<DeviceBag>(dr.GetByOwnerID(accumulator.UserID)).ConvertAll(delegate(DeviceBag device) { Device d = new Device(); d.LoadByID(device.ID); return d; });
                NmeaServiceApplication nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                //stop manager
                foreach (Device d in devices)
                {
                    foreach (NmeaConnection nc in nsa.GetIncomingConnections(d))
                    {
                        // Connections without an "AccumulatorManager" custom object give null
                        // through the as-cast and are skipped.
                        AccumulatorManager am = nc.GetCustomObject("AccumulatorManager") as AccumulatorManager;
                        if (am != null)
                        {
                            am.Stop(nc);
                        }
                    }
                }

                //delete data
                ClearData(m_iAccumulatorID);

                //reset values
                accumulator.Initiate(m_dblValue, m_dtTime, delegate(int iTotalSteps, int iCurrentStep, string strStepDescription, string strCustomState)
                {
                    // Each step of Initiate is pushed to the command's progress and flushed at
                    // once, so the caller sees every step as it happens.
                    this.UpdateProgress(iCurrentStep, iTotalSteps, strStepDescription, strCustomState);
                    this.DoFlushProgress();
                });

                //Disconnect to refresh
                foreach (Device d in devices)
                {
                    // The connections are fetched again here, so this set can differ from the one
                    // seen in the stop step.
                    foreach (NmeaConnection nc in nsa.GetIncomingConnections(d))
                    {

                        nc.Dispose();
                    }
                }

            }
            base.Commit();
        }

        public override string Name
        {
            get { return "_InitiateAccumulator"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.ForceSync; }
        }



        /// <summary>
        /// Clears the accumulator's data one AccumulatorInfo at a time, then removes that info
        /// record.
        /// </summary>
        public void ClearData(int iAccumulatorID)
        {

            AccumulatorInfoReader accInfoReader = new AccumulatorInfoReader();
            // The reader's results are copied into a list before the loop, so the loop does not
            // walk the reader while records are being removed.
            List<AccumulatorInfo> accumulatorInfoList = new List<AccumulatorInfo>(accInfoReader.Get(iAccumulatorID));
            foreach (AccumulatorInfo ai in accumulatorInfoList)
            {
            // The call repeats while its result equals the 1000 passed in; any other result ends
            // the loop.
            while (Accumulator.ClearDataForInfoID(ai.ID, 1000) == 1000){}
                //At this point the accinfo has no log items, delete
                ai.LoadByID(ai.ID); //Reload to get modified state
                ai.Remove();
                ai.Update();
            }
        }
    }
}
