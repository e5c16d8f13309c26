using WelmeRel.Online.Net.Udp;
using WelmeRel.Online.Net;

namespace WelmeRel.Sanav
{
	/// <summary>
	/// The UDP connection sends commands wrapped the same way as the TCP connection.
	/// </summary>
	public class SanavUdpConnection: UdpPoolConnection
	{
		public SanavUdpConnection(UdpClientWrapper wrapper)
            :base(wrapper)
		{
		}

        /// <summary>
        /// Create the parser that will be used.
        /// </summary>
        /// <returns>The parser to be used.</returns>
        protected override WelmeRel.Online.Net.Protocol CreateProtocol()
        {
            return new SanavProtocol(this);
        }

        /// <summary>
        /// Handles the event for sending protocol data to the device.
        /// We need to check if the data is going to be UDP or TCP.
        /// </summary>
        protected override void DoProtocolToDevice(byte[] arrData)
        {
            // A length change is how this detects that wrapping added bytes, and only then is the
            // wrapped packet logged.
            byte[] arrFinalPacket = SanavProtocol.WrapCommand(arrData);
            if (arrFinalPacket.Length != arrData.Length)
            {
                //Trigger event to get pristine data for logging
                TriggerRawDataToDevice(arrFinalPacket);
            }

            // Trigger event so that the original protocol commands may be 
            // logged in non-binary format
            base.DoProtocolToDevice(arrFinalPacket);
        }
	}
}
