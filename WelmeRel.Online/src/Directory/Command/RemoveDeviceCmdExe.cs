using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Direct;
using NLog;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;

namespace WelmeRel.Online.Directory.Command
{
    /// <summary>
    /// Removes a device and all the shares.
    /// </summary>
    /// <seealso cref="RemoveDeviceCmdBuilder"/>
    [Loadable(Installable=true, Description="Removes a device from the system.")]
    public class RemoveDeviceCmdExe : SystemCmd
    {
		private int m_iDeviceID = 0;

		public override void Begin()
		{
		}

		/// <summary>
		/// Processes the FRVAL sentence containing the id of the device to remove.
		/// </summary>
		/// <param name="sentence"></param>
		protected override void DoProcessSentence(Sentence sentence)
		{
			if(FRVAL.IsFRVAL(sentence))
			{
				FRVAL frVal = new FRVAL( sentence );

                if (frVal.IsName("iDeviceID"))
                {
                    if (!int.TryParse(frVal.Value, out m_iDeviceID))
                        m_nlog.Error("Failed to parse device id '{0}'", frVal.Value);
                }
                
			}		
		}

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public override void Commit()
		{
            using (AutoTransaction t = new AutoTransaction())
            {
                Device device = new Device();
                device.LoadByID(m_iDeviceID);
                m_nlog.Info("Removing Device = {0}", device);
                // Edit rights are checked on the device owner inside the transaction. If the check
                // throws, the transaction does not commit and the device is kept.
                AssertEditUsers(device.DeviceOwnerID, true);
                // The device is disconnected only after the check, before its row is removed.
                WelmeRelClientDirect.Execute(new Privitix.Nmea.Command.DisconnectDeviceCmdBuilder(this.m_iDeviceID));
                device.Remove();
                device.Update();
                t.Commit();
            }

            base.Commit();
		}

		public override void Rollback()
		{
		}

		/// <summary>
		/// Command identifier.
		/// </summary>
		public override string Name
		{
			get{return "_RemoveDevice";}
		}

		public override string Namespace
		{
			get{return "WelmeRel";}
		}

		public override bool Outgoing
		{
			get{return false;}
		}

    }
}
