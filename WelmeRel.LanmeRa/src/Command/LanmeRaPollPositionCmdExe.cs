namespace WelmeRel.LanmeRa.Command
{

    /// <summary>
    /// Command that will ask a Device to send one position update.
    /// 
    /// </summary>
	[Privitix.Reflection.LoadableAttribute(Installable = true, Description = "LanmeRa implementation of _PollPosition. Asks device to send one position update.")]
	public class LanmeRaPollPositionCmdExe : Online.Command.Outgoing.PollPositionCmdExe
	{
		#region Definition
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Number of progress steps.
		/// </summary>
		const int STEPS_MAX = 2;

		/// <exclude/>
		public override string Namespace {
			get { return "LanmeRa"; }
		}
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
            // Field 1 set to 1 asks for a single position report.
            builder.SetField(0, "AT+GTRTO=" + password);
            builder.SetField(1, 1);
            builder.SetField(2,  LanmeRaBuilder.BuildLanmeRaDateTime(System.DateTime.UtcNow));  

			m_nlog.Info("To device: {0}", "AT+GTRTO");
			this.SendToDevice(builder.ToByteArray(), "sms", true);
			this.UpdateProgress(1, STEPS_MAX, "Requesting one position update. Waiting for reply...", "Step_1");
        }

        /// <summary>
        /// Untill this command has updated its progress to this event, it will be queued
        /// to the available compatible executors for piping onwards processing.
        /// </summary>
        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
			bool bFinished = false;
            LanmeRaSentence lanmeRaMessage = oDeviceData as LanmeRaSentence;
			// Only a position report received while in "Step_1" finishes the command; other
			// messages keep it pending.
			if (lanmeRaMessage != null && strCustomState == "Step_1" && lanmeRaMessage.GetCommand() == "+RESP:GTRTL")
			{
				// Step 2 of 2, so progress reaches 100 percent here.
				this.UpdateProgress(2, STEPS_MAX, "Position request completed", "Completed");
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

	}	// LanmeRaPollPositionCmdExe
}
