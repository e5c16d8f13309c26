namespace WelmeRel.Jalterex
{
    using System.Collections.Generic;
    using System.Net.Sockets;

    using NLog;

    using Privitix.Threading;

    using WelmeRel.Online.Net;
    using WelmeRel.Online.Net.Tcp;

    /// <summary>
    /// TCP connection of a Jalterex device. Pooled by IMEI, so a device that reconnects keeps its
    /// session. While BlockToDevice is set, data for the device is held back (the protocol sets it
    /// while a package from the device is processed, so nothing reaches the device before that
    /// package is acknowledged); FlushBlock sends what was held back.
    /// </summary>
    public class TelTcpConnection : TcpPoolConnection
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private bool m_bBlockToDevice = false;
        private List<byte[]> m_lstBlocked = new List<byte[]>();
        private object m_oLockBlocked = new object();

        public TelTcpConnection(Socket socket)
            : base(socket)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new TelTcpProtocol(this);
        }

        /// <summary>
        /// True to hold back data for the device until FlushBlock is called.
        /// </summary>
        public bool BlockToDevice
        {
            get
            {
                return m_bBlockToDevice;
            }
            set
            {
                m_bBlockToDevice = value;
            }
        }

        /// <summary>
        /// Sends the data held back while BlockToDevice was set, in order. Returns true if there
        /// was any, that is something has just been sent to the device.
        /// </summary>
        public bool FlushBlock()
        {
            List<byte[]> lstSend;
            using (TimedLock.Lock(m_oLockBlocked, "FlushBlock"))
            {
                if (m_lstBlocked.Count == 0)
                {
                    return false;
                }
                lstSend = new List<byte[]>(m_lstBlocked);
                m_lstBlocked.Clear();
            }

            foreach (byte[] arrData in lstSend)
            {
                base.DoProtocolToDevice(arrData);
            }
            return true;
        }

        /// <summary>
        /// Text commands (template commands typed by a user) go to the device wrapped in a codec 12
        /// command packet; binary data (acknowledgements, Garmin packets) goes as it is.
        /// </summary>
        protected override void DoProtocolToDevice(byte[] arrData)
        {
            byte[] arrDataNew = TelTcpProtocol.WrapGprsCommand(arrData);
            if (arrDataNew.Length != arrData.Length)
            {
                TriggerRawDataToDevice(arrDataNew);
            }

            using (TimedLock.Lock(m_oLockBlocked, "DoProtocolToDevice"))
            {
                if (m_bBlockToDevice)
                {
                    m_nlog.Debug("Blocked data to device {0}", this);
                    m_lstBlocked.Add(arrDataNew);
                    return;
                }
            }
            base.DoProtocolToDevice(arrDataNew);
        }
    }
}
