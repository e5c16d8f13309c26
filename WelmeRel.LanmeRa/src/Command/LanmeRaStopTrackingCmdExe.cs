namespace WelmeRel.LanmeRa.Command
{

    /// <summary>
    /// Command that will ask a Device to stop sending it's location.
    /// 
    /// </summary>
	[Privitix.Reflection.LoadableAttribute(Installable = true, Description = "LanmeRa implementation of _StopTracking. Asks device to stop tracking.")]
	public class LanmeRaStopTrackingCmdExe : Online.Command.Outgoing.StopTrackingCmdExe
	{
		#region Definition

		/// <exclude/>
		public override string Namespace {
			get { return "LanmeRa"; }
		}

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Number of progress steps.
		/// </summary>
		const int STEPS_MAX = 2;
		#endregion Definition

		#region Command execution

        /// <summary>
        /// Run the command by sending it to the device by SMS.
        /// </summary>
        protected override void Execute()
        {
            LanmeRaDeviceDefinition dd = this.OutgoingDevice.DeviceDefinition as LanmeRaDeviceDefinition;

            // Falls back to a fixed placeholder password when the device definition is not of this
            // family.
            string password = dd != null ? dd.DefaultDevicePassword : "xxxxx";

		    LanmeRaBuilder builder = new LanmeRaBuilder();
			// Stop reuses the start command with a zero-length window, 0000 to 0000, and zero
			// intervals.
			builder.SetField(0, "AT+GTTRI=" + password);
            builder.SetField(1, "0000");
            builder.SetField(2, "0000");
			builder.SetField(3,0);// Optional, Do not upload time
			builder.SetField(4,0);// Optional, Do not upload mileage
            builder.SetField(5, LanmeRaBuilder.BuildLanmeRaDateTime(System.DateTime.UtcNow));
			m_nlog.Info("To device: {0}", "AT+GTTRI");
			this.SendToDevice(builder.ToByteArray(), "sms", true);

			this.UpdateProgress(1, STEPS_MAX, "Stop tracking. Waiting for reply...", "Step_1");
		}

		/// <summary>
		/// Untill this command has updated its progress to this event, it will be queued
		/// to the available compatible executors for piping onwards processing.
		/// </summary>
		public override bool PendingCommit(object oDeviceData, string strCustomState)
		{
			bool bFinished = false;
            LanmeRaSentence lanmeRaMessage = oDeviceData as LanmeRaSentence;
            // Stop completes on the acknowledgement "+ACK:GTTRI", while start waits for
            // "+RESP:GTTRI"; the two are not interchangeable.
            if (lanmeRaMessage != null && strCustomState == "Step_1" && lanmeRaMessage.GetCommand() == "+ACK:GTTRI")
			{
				this.UpdateProgress(2, STEPS_MAX, "Tracking stopped!", "Completed");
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

    }   // LanmeRaStopTrackingCmdExe
}
