using NLog;
using Privitix.Nmea;
using Privitix.Reflection;

namespace WelmeRel.Online.Command
{
	/// <summary>
	/// Sent by a device to server after it has recycled power or soft reset.
	/// </summary>
	[Loadable(Installable = true, Description = "Sent by a device to server after it has recycled power or soft reset.")]
	public class DeviceResetCmd : IncomingCmd 
	{
		private static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		
		/// <summary>
		/// The reset is only logged; no queue or device state changes.
		/// </summary>
		public override void Begin()
		{
			m_nlog.Info("_DeviceReset from {0}", NmeaConnection);
		}
		
		protected override void DoProcessSentence(Sentence sentence)
		{
		}
		
		public override void Rollback()
		{
		}
		
		public override void Commit()
		{
			base.Commit();
		}
		
		public override string Name
		{
			get { return "_DeviceReset"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}
	}
}
