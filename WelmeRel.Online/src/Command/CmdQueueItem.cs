using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Message.DAO;
using WelmeRel.Online.Net;
using WelmeRel.Online.Command;
using WelmeRel.Online.Reporting;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Command.DAO;
using WelmeRel.Online.Directory;

using Privitix.DAO;

namespace WelmeRel.Online.Command
{
	/// <summary>
	/// Persisted queue entry for one gate command. The handler is either supplied on add or rebuilt
	/// lazily from the stored argument sentences.
	/// </summary>
	public class CmdQueueItem:QueueItem
	{
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();




        GateCmd m_gateCmd = null;   // Only for adding items

        int m_iGateCmdID = 0;
        string m_strGateCmdName = null;
        int m_iAppID = 0;
        bool m_bGuaranteed = false;

        int m_iStepCurrent = 0, m_iStepMax = 0;
        string m_strStepDesc = null;

        // Can be set by commands to indicate their current status, phase etc 
        string m_strCustomState = null;

        #region Ctor
        public CmdQueueItem(GateCmd gateCmd, int iAppID)
        {
            m_gateCmd = gateCmd;
            // A null command stores ID 0 and not guaranteed.
            m_iGateCmdID = (gateCmd != null) ? gateCmd.ID : 0;
            m_iAppID = iAppID;
            m_bGuaranteed = (gateCmd != null) ? gateCmd.Guaranteed : false;
        }

        // Loaded
        internal CmdQueueItem(int iGateCmdID, string strGateCmdName, int iStepCurrent, int iStepMax, string strStepDesc,               
            string strCustomState, int iAppID, bool bGuaranteed)
        {
            m_iGateCmdID = iGateCmdID;
            m_strGateCmdName = strGateCmdName;
            m_iStepCurrent = iStepCurrent;
            m_iStepMax = iStepMax;
            m_strStepDesc = strStepDesc;
            m_strCustomState = strCustomState;

            m_iAppID = iAppID;
            m_bGuaranteed = bGuaranteed;
        }
        #endregion

        #region Public data set functions
        
        

        /// <summary>
        /// Base error state is set first, then the command's own rollback runs; a failing rollback
        /// is logged and swallowed so the error is still recorded.
        /// </summary>
        public override void SetError(Exception ex)
        {
            base.SetError(ex);
            // Set error info on the cmd
            GateCmd gateCmd = this.GateCmd;


            if (gateCmd != null)
            {
                try
                {
                    gateCmd.Error = ex;
                    gateCmd.Rollback();
                }
                catch (Exception cmdEx)
                {
                    m_nlog.ErrorException(string.Format("Rollback failed for {0}", gateCmd), cmdEx);
                }
            }
        }

        // Status can be quickly changed for all (X) pending items on a connection. This way we can update the YellowPages for X subscriptions by sending one command (Ending subscription).
        // We exploit this by letting the item know that it should also change status. The user/code will change the status to Subscription_Terminated in the pending queue and 
        // since this item asks, it simultaneously changes status on BOTH this item (in the pending queue) and the in-progress item. 
        // Only outgoing commands are affected because in-progress incoming commands just ignore this function. Only serverside outgoing commands are affected since they are in fact the pending serverside...
        public override DeliveryStatus ChangeStatusForPending
        {
            get
            {
                // Items without an outgoing command report Delivered.
                DeliveryStatus status = DeliveryStatus.Delivered;

                OutgoingCmd cmd = this.GateCmd as OutgoingCmd;
                if (cmd != null)
                {
                    status = cmd.ChangeStatusForPending;
                }
				return status;
            }
        }


        public void UpdateProgress(int iStepCurrent, int iStepMax, string strStepDesc, string strCustomState)
        {
            
            // 0 or null means no change
            if (iStepCurrent != 0)
            {
                if (m_iStepCurrent != iStepCurrent)
                {
                    m_iStepCurrent = iStepCurrent;
                    // ItemDirty is set only on a real change, so an unchanged value does not mark
                    // the item for saving.
                    ItemDirty = true;
                }
            }

            if (iStepMax != 0)
            {
                if (m_iStepMax != iStepMax)
                {
                    m_iStepMax = iStepMax;
                    ItemDirty = true;
                }
            }

            if (strStepDesc != null)
            {
                if (m_strStepDesc != strStepDesc)
                {
                    m_strStepDesc = strStepDesc;
                    // Strings are cut to 255 characters, for example a 300-character description
                    // keeps its first 255.
                    if (m_strStepDesc.Length > 255)
                        m_strStepDesc = m_strStepDesc.Substring(0, 255);

                    ItemDirty = true;
                }
            }

            if (strCustomState != null)
            {
                if (m_strCustomState != strCustomState)
                {
                    m_strCustomState = strCustomState;
                    if (m_strCustomState.Length > 255)
                        m_strCustomState = m_strCustomState.Substring(0, 255);
                    ItemDirty = true;
                }
            }

        }
        #endregion

        #region Public
        public GateCmd GateCmd
        {
            get 
            {
                // Rebuilt at most once from the stored arguments; if the build returns null it is
                // tried again on the next access.
                if (m_gateCmd == null)
                {
                    
                    m_gateCmd = m_CreateGateCmd(m_iGateCmdID);
                    
                }
                return m_gateCmd;
            }
        }
        

        // Used for reporting progress of the gate cmd - if another one is defined for the target device.
        GateCmd m_gateCmdReplaced = null;
        bool m_bGateCmdReplacedChecked = false;
        /// <summary>
        /// Looks up the alias in reverse: finds the key whose alias value equals this command's ID.
        /// It is checked once; a result of null is cached through the flag.
        /// </summary>
        public GateCmd GateCmdReplaced
        {
            get
            {
                // NOT THREAD SAFE. Should be called before the ProgressReporter kicks in so it gets right- or wrong - responded to.
                if (m_gateCmdReplaced == null && !m_bGateCmdReplacedChecked)
                {
                    // Get the target device
                    Device dev = null;
                    try
                    {
                        dev = new Device();
                        dev.LoadByID(ClientDeviceID);
                    }
                    catch (DeviceNotFoundException)
                    {
                    }

                    if (dev != null)
                    {
                        // Get the device definition

                        DeviceDefinition def = dev.DeviceDefinition;
                        if (def != null)
                        {
                            // Hash of commands in that device definition
                            int iCmdID = 0;
                            IDictionary<int, int> hashAliases = def.GetCommandAliases();
                            foreach (KeyValuePair<int, int> kvp in hashAliases)
                            {
                                int iKey = kvp.Key;
                                int iValue = kvp.Value;

                                // The first match in dictionary order wins when several keys map
                                // to the same command.
                                if (this.GateCmd != null && iValue == this.GateCmd.ID)
                                {
                                    // Found it!
                                    iCmdID = iKey;
                                    break;
                                }
                            }

                            // Alias keys of 0 or below count as not found.
                            if (iCmdID > 0)
                            {
                                m_gateCmdReplaced = m_CreateGateCmd(iCmdID);
                            }
                        }
                    }

                    m_bGateCmdReplacedChecked = true;

                }
                return m_gateCmdReplaced;
            }
        }

        GateCmd m_CreateGateCmd(int iGateCmdID)
        {
            CmdArgDAOSQL arg = GateDAOFactory.GetDAOFactory().GetCmdArgDAO();
            arg.LoadByCmdQueueItemID(this.ID);
            FRCMD frcmd = null;
            Sentence next = null;
            ROUTE route = null;

            // $FRCMD contains parameter for each sentence until next sentence is FRCMD or FRRET. Look for one of them, to get the first FRCMD
            // $ROUTE are optional and located before $FRCMD (first two entries)
            for (int i = 0; i < 2; i++)
            {
                next = arg.GetSentence(i);
                if (ROUTE.IsROUTE(next))
                {
                    route = new ROUTE(next);
                }
                if (FRCMD.IsFRCMD(next))
                {
                    frcmd = new FRCMD(next);
                    break;
                }
            }

            // We will now know what gate command that is
            GateCmd gateCmdReturned = CmdFactory.GetSingleton().CreateGateCmd(iGateCmdID, frcmd, route);

            // add the argument sentences
            if (gateCmdReturned != null)
            {
                for (int i = 0; (next = arg.GetSentence(i)) != null; i++)
                {
                    gateCmdReturned.AddSentence(next);
                }

                // Notify the command that it can now deserialize.
                for (int i = 0; (next = gateCmdReturned.GetSentence(i)) != null; i++)
                {
                    try
                    { 
                        // Do not pass new args to it since they were necessarily not passed when deserializing it (recursion)
                        if (!ROUTE.IsROUTE(next) && !FRCMD.IsFRCMD(next) && !FRRET.IsFRRET(next))
                            gateCmdReturned.ProcessData(next);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(string.Format("Could not process {0} when loading {1}", next, gateCmdReturned), ex);
                    }
                }
            }

            return gateCmdReturned;
        }

        public string GateCommandName
        {
            get 
            {
                // Get the name if it was not loaded. The command might not be needed if one just wants to remove the command and not run it
                if (m_strGateCmdName == null && this.GateCmd != null)
                    m_strGateCmdName = this.GateCmd.Name;

                return m_strGateCmdName;
            }
        }

        public int StepCurrent
        {
            get { return m_iStepCurrent; }
        }
        
        public int StepMax
        {
            get { return m_iStepMax; }
        }

        public string StepDesc
        {
            get { return m_strStepDesc; }
        }

        public string CustomState
        {
            get 
            { 
                return m_strCustomState;
            }
        }


        public override DateTime TimestampClient
        {
            get
            {
                // Command items carry no client timestamp.
                return DateTime.MinValue;
            }
        }

        public int ApplicationID
        {
            get { return m_iAppID; }
        }

        public bool Guaranteed
        {
            get { return m_bGuaranteed; }
        }

        public override QueueItemBag ToBag()
        {
            return new CmdQueueItemBag((int)ID, 
                GateCommandName, 
                StepCurrent, 
                StepMax, 
                StepDesc, 
                this.ErrorDesc, 
                this.ClientDeviceID, 
                null, 
                this.ClientUserID, 
                null, 
                null, 
                this.DeliveryStatus,
                this.Outgoing,
                TimestampClient,
                this.TimestampQueued,
                this.TimestampDelivered,
                this.TimestampLastTry,
                this.RetryCount, CustomState, this.QueueID);
        }
        #endregion

        public override string ToString()
        {
            if (GateCmd != null)
            {
                return string.Format("{0}", GateCmd);
            }
            else if (GateCommandName != null)
            {
                return string.Format("{0}", GateCommandName);
            }

            return base.ToString();
        }

        public override void OnPermanentFailure()
        {
            // GateCmd can be null here when the handler cannot be rebuilt.
            GateCmd gateCmd = this.GateCmd;
            if (gateCmd != null)
                gateCmd.OnPermanentFailure(this.ErrorDesc);
        }

        public override void OnFailureNotificationRequired()
        {
            GateCmd gateCmd = this.GateCmd;
            if (gateCmd != null)
                gateCmd.OnFailureNotificationRequired();
        }
    }
}
