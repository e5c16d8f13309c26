namespace WelmeRel.LanmeRa.Command
{
    using System;

    /// <summary>
    /// Command that sends the GPRS settings to a device by SMS and then
    /// requests one position update to verify the setup.
    /// </summary>
    [Privitix.Reflection.LoadableAttribute(Installable = true, Description = "LanmeRa implementation of _GprsSettings. Sends GPRS settings to devices.")]
    public class LanmeRaGprsSettingsCmdExe : WelmeRel.Online.Command.Outgoing.GprsSettingsCmdExe
    {
        #region Members

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Number of progress steps.
        /// </summary>
        const int STEPS_MAX = 3;

        #endregion Members

        #region Definition

        /// <exclude/>
		public override string Namespace { get { return "LanmeRa"; } }

        #endregion Definition

        #region Command execution

        /// <summary>
        /// Run the command by sending it to the device by SMS.
        /// </summary>
		protected override void Execute()
        {
            LanmeRaBuilder builder = new LanmeRaBuilder();

            // The cast yields null when the device is not of this family, so the password falls
            // back to a fixed placeholder instead of throwing.
            LanmeRaDeviceDefinition dd = this.OutgoingDevice.DeviceDefinition as LanmeRaDeviceDefinition;

            string password = dd != null ? dd.DefaultDevicePassword : "xxxxx";
            Privitix.Directory.UserSettings us = new Privitix.Directory.UserSettings();
            us.LoadByKey("LanmeRa", this.OutgoingDevice.DeviceOwnerID, "ReportMode");
            // Report mode is stored per device owner under the "LanmeRa" key; an owner with no
            // saved value gets 0.
            int reportMode = (int) us.GetValue("ReportMode", null, typeof (int), 0);
            // Setup server
            builder.SetField(0, "AT+GTSRI=" + password);
            builder.SetField(1, reportMode); // Report Mode including GPRS.
            builder.SetField(2, 0);
            builder.SetField(3, this.GprsApn);
            builder.SetField(4, this.GprsUsername);
            builder.SetField(5, this.GprsPassword);
            builder.SetField(6, this.ProtocolIPAddress.ToString());
            // Only the TCP port is sent, so the tracker is set up to report over TCP to the
            // protocol address above.
            builder.SetField(7, GetProtocolPort("tcp"));
            builder.SetField(8, this.SmsProxyPhoneNumber.ToString());
            // The current UTC time is sent with the command; keep UTC here, not local time.
            builder.SetField(9, LanmeRaBuilder.BuildLanmeRaDateTime(DateTime.UtcNow));

            m_nlog.Info("To device: {0}", "AT+GTSRI");
            // The last argument matches RequiresAck being true, so the command waits for a reply
            // from the device.
            this.SendToDevice(builder.ToByteArray(), "sms", true);

            // The "Step_1" state is what PendingCommit matches on; renaming it here without
            // changing it there stalls the command.
            this.UpdateProgress(1, STEPS_MAX, "Sends GPRS settings to tracker. Waiting for reply...", "Step_1");
        }

        /// <summary>
        /// Untill this command has updated its progress to this event, it will be queued
        /// to the available compatible executors for piping onwards processing.
        /// </summary>
		public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            // Returns true only after the final reply; any other message, including one out of
            // step, leaves the command pending.
            bool bFinished = false;
            LanmeRaSentence lanmeRaMessage = oDeviceData as LanmeRaSentence;
            LanmeRaDeviceDefinition dd = this.OutgoingDevice.DeviceDefinition as LanmeRaDeviceDefinition;
            string password = dd != null ? dd.DefaultDevicePassword : "xxxxx";
            // Step 1 ends on the acknowledgement of the settings, which triggers the position poll
            // as step 2.
            if (lanmeRaMessage != null && strCustomState == "Step_1" &&
                lanmeRaMessage.GetCommand() == "+ACK:GTSRI")
            {
                LanmeRaBuilder builder = new LanmeRaBuilder();
                // Same request as the poll position command, used here to confirm the new settings
                // by getting one real position back.
                builder.SetField(0, "AT+GTRTO=" + password);
                builder.SetField(1, 1);
                builder.SetField(2, LanmeRaBuilder.BuildLanmeRaDateTime(System.DateTime.UtcNow));
                this.SendToDevice(builder.ToByteArray(), "sms", true);
                this.UpdateProgress(2, STEPS_MAX, "Requesting one position update. Waiting for reply...", "Step_2");
            }
            else if (lanmeRaMessage != null && strCustomState == "Step_2" &&
                     lanmeRaMessage.GetCommand() == "+RESP:GTRTL")
            {
                this.UpdateProgress(3, STEPS_MAX, "Tracker setup completed", "Completed");
                bFinished = true;
            }
            return bFinished;
        }

        /// <summary>
        /// Identify if this gate cmd requires to receive an ACK for this Gate Command.
        /// </summary>
        public override bool RequiresAck
        {
            get { return true; }
        }

        #endregion Command execution

    }   // LanmeRaGprsSettingsCmdExe
}
