/*
 * Handles one ATrack UDP device endpoint. It attaches an ATrackProtocol bound to this connection
 * and wraps each outgoing command for GPRS before the base sends it.
 */
using WelmeRel.Online.Net.Udp;
using Privitix.Geo;

using WelmeRel.Online;
using WelmeRel.Online.Net;

using NLog;


namespace WelmeRel.ATrack
{
    public class ATrackUdpConnection : UdpConnection
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #region Constructors

        public ATrackUdpConnection(UdpClientWrapper wrapper)
            : base(wrapper)
        {
        }

        #endregion

        #region Overridden methods

        protected override Protocol CreateProtocol()
        {
            return new ATrackProtocol(this);
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            byte[] arrDataNew = ATrackProtocol.WrapGprsCommand(arrData);

            // When wrapping changes the length, the wrapped bytes are raised as raw outgoing data
            // before they are sent.
            if (arrDataNew.Length != arrData.Length)
            {
                this.TriggerRawDataToDevice(arrDataNew);
            }

            base.DoProtocolToDevice(arrDataNew);
        }
        #endregion
    }
}
