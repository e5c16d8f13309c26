/*
 * Sends a stop-tracking command to a CydaTro device and judges the device's reply. Execute picks
 * an X-family or A-family command by the device definition, builds it with CydaTroBuilder and
 * sends its bytes over tcp. RequiresAck is true, so replies go to PendingCommit. PendingCommit
 * throws on an error sentence, passes a matching OK to the base class, and otherwise returns
 * false.
 */
namespace WelmeRel.CydaTro.Command
{
	using System;
	using WelmeRel.Online;
	using WelmeRel.Online.Command.Outgoing;
	using WelmeRel.Online.Command;



	/// <summary>
	/// CydaTro implementation of _StopTracking.
	/// </summary>
	[Privitix.Reflection.LoadableAttribute(Installable = true, Description = "CydaTro implementation of _StopTracking. Asks device to send one position update.")]
	public class CydaTroStopTrackingCmdExe : WelmeRel.Online.Command.Outgoing.StopTrackingCmdExe
	{
		/// <summary>
		/// m_strDevicePassword
		/// </summary>
		private String m_strDevicePassword = null;

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Namespace property 
		/// </summary>
		public override String Namespace
		{
			get
			{
				return "CydaTro";
			}
		}

		public override bool RequiresAck
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Execute
		/// </summary>
		protected override void Execute()
		{
			// Kept in a field so m_ExecuteX can put it in field 1. An empty or null password falls
			// back to "0000". The A-family command does not use it.
			m_strDevicePassword = this.OutgoingDevice.DevicePassword;
			if (String.IsNullOrEmpty(m_strDevicePassword))
				m_strDevicePassword = "0000";

			// The "as" cast gives null for any other definition type, and null fails both checks
			// below, so it ends at the throw.
			IntelliTracDeviceDefinition def = this.OutgoingDevice.DeviceDefinition as IntelliTracDeviceDefinition;

			if (def is XFamilyDeviceDefinition)
			{
				m_ExecuteX();
				return;
			}
			else if (def is AFamilyDeviceDefinition)
			{
				m_ExecuteA();
				return;
			}
			else
				throw new GateCmdException("Device type not set");
		}

		private void m_ExecuteX()
		{
			CydaTroBuilder builder = new CydaTroBuilder();

			builder.SetCommand("$ST+STOPTRACKING");
			builder.SetField(1, m_strDevicePassword);

			m_nlog.Info("To device: {0}", builder);

			SendToDevice(builder.ToByteArray(), "tcp", false);
		}

		private void m_ExecuteA()
		{
			CydaTroBuilder builder = new CydaTroBuilder();

			builder.SetCommand("AT$PDSR");
			builder.SetField(1, 0);

			m_nlog.Info("To device: {0}", builder);

			SendToDevice(builder.ToByteArray(), "tcp", false);
		}

		/// <summary>
		/// Waits for the device to respond to the command.
		/// </summary>
		/// <param name="oDeviceData">The data received from the device.</param>
		/// <param name="strCustomState">The state associated with the device data.</param>
		/// <returns>True if observer should continue to wait for device response</returns>
		public override bool PendingCommit(Object oDeviceData, String strCustomState)
		{
			CydaTroSentence sent = oDeviceData as CydaTroSentence;
			m_strDevicePassword = this.OutgoingDevice.DevicePassword;
			if (String.IsNullOrEmpty(m_strDevicePassword))
				m_strDevicePassword = "0000";

			bool bResult = false;

			if (CydaTroER.IsER(sent))
			{
				CydaTroER er = new CydaTroER(sent);
				throw new GateCmdException(String.Format("Error from device {0}, code {1}", OutgoingDevice, er.ErrorCode));
			}
			else if ((CydaTroOK.IsOK(sent)) && ((sent.GetCommand() == "STOPTRACKING") || (sent.Prefix == null)))
			{
				// Only an OK whose command is STOPTRACKING, or an OK with no prefix, reaches the
				// base commit.
				bResult = base.PendingCommit(oDeviceData, strCustomState);
			}
			else if (CydaTroRP.IsRP(sent))
			{
			}

			// RP sentences and unmatched replies leave bResult false.
			return bResult;
		}
	}
}
