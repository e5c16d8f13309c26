/*
 * Runs the get-crash-data command as a single-step pending command. Execute fails fatally when the
 * crash plugin is missing. Both Execute and PendingCommit call ExecuteStep, which sends AT$GDAT to
 * the device over TCP and marks the command complete once the send succeeds.
 */
using System;
using System.Text;

using Privitix.Reflection;
using Privitix.Message;
using Privitix.DAO;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Net.Tcp;

using NLog;

namespace WelmeRel.ATrack.Crash
{
    [Loadable(Installable = true, Description = "ATrack get crash data command.")]
    public class ATrackGetCrashDataCmdExe : ConfigCmd
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region IConfigCmd Members

        public override bool RequiresAck
        {
            get { return true; }
        }
        #endregion


        public override string Name
        {
            get
            {
                return "_GetCrashData";
            }
        }

        public override string Namespace
        {
            get
            {
                return "ATrack";
            }
        }


        protected override void Execute()
        {
            if (!CrashPluginServices.CrashInstalled)
            { throw new QueueFatalError("Crash plugin is not installed"); }

            this.UpdateProgress(1, 2, "Sending request", null);

            ExecuteStep(null);
        }


        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            return ExecuteStep(oDeviceData);
        }

        protected bool ExecuteStep(object oDeviceData)
        {
            bool executedComplete = false;
            try
            {
                string devicePassword = null;
                if (this.OutgoingDevice != null && !String.IsNullOrEmpty(this.OutgoingDevice.DevicePassword))
                {
                    devicePassword = this.OutgoingDevice.DevicePassword + ",";
                }
                // The device reply is not inspected, so a successful send alone completes the
                // command.
                this.SendToDevice(System.Text.Encoding.ASCII.GetBytes("AT$GDAT"), "tcp", true);

                this.UpdateProgress(2, 2, "Request sent. Device will send crash data soon...", null);
                executedComplete = true;
            }
            catch (WelmeRel.Online.GateCmdException ex)
            {
                // A missing transport means the device is not connected. Progress returns to step
                // 1 with a waiting note and false is returned, and a later PendingCommit call
                // sends again.
                if (ex.Message != null && ex.Message.StartsWith("Could not find transport"))
                {
                    this.UpdateProgress(1, 2, "Waiting for the device to connect", null);
                }
                else
                {
                    throw;
                }
            }
            return executedComplete;
        }
    }
}
