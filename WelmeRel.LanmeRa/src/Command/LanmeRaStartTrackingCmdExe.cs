namespace WelmeRel.LanmeRa.Command
{

    /// <summary>
    /// Command that will ask a Device to start sending it's location.
    /// 
    /// </summary>
	[Privitix.Reflection.LoadableAttribute(Installable = true, Description = "LanmeRa implementation of _StartTracking. Asks device to start tracking.")]
	public class LanmeRaStartTrackingCmdExe : Online.Command.Outgoing.StartTrackingCmdExe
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

		    WelmeRel.Tracks.TrackRecorder lifeTrackRecorder = this.OutgoingDevice.DeviceOwner.LifeTrackRecorder;
			// TimeFilter is divided by 60 and truncated, so a filter of 150 gives 2 and 59 or less
			// gives 0.
			int timeInterval = (int) (lifeTrackRecorder.TimeFilter / 60.0);
			// A zero interval is raised to 1 so the device is never sent a zero period for
			// starting.
			timeInterval = (timeInterval == 0) ? 1 : timeInterval;

			LanmeRaBuilder builder = new LanmeRaBuilder();
            builder.SetField(0, "AT+GTTRI=" + password);
            // Window 0000 to 2359 covers the whole day, so tracking runs around the clock.
            builder.SetField(1, "0000");
			builder.SetField(2, "2359");
			builder.SetField(3,timeInterval);
			// Field 4 is the same interval multiplied back by 60; with an interval of 2 it is 120.
			builder.SetField(4, timeInterval * 60);
            builder.SetField(5, LanmeRaBuilder.BuildLanmeRaDateTime(System.DateTime.UtcNow));
			m_nlog.Info("To device: {0}", "AT+GTTRI");
			this.SendToDevice(builder.ToByteArray(), "sms", true);

			this.UpdateProgress(1, STEPS_MAX, "Start tracking. Waiting for reply...", "Step_1");
		}

		/// <summary>
		/// Untill this command has updated its progress to this event, it will be queued
		/// to the available compatible executors for piping onwards processing.
		/// </summary>
		public override bool PendingCommit(object oDeviceData, string strCustomState)
		{
			bool bFinished = false;
            LanmeRaSentence lanmeRaMessage = oDeviceData as LanmeRaSentence;
            // Start completes on a "+RESP:GTTRI" reply, unlike stop, which waits for "+ACK:GTTRI".
            if (lanmeRaMessage != null && strCustomState == "Step_1" && lanmeRaMessage.GetCommand() == "+RESP:GTTRI")
			{
				this.UpdateProgress(2, STEPS_MAX, "Tracking started!", "Completed");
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

    }   // LanmeRaStartTrackingCmdExe
}
