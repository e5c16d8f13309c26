/*
 * Enfora TCP connection that adapts outgoing data and exposes pooling state. Outgoing AT text is
 * re-encoded to the binary AT form before sending. A pooled restart sets a flag that
 * IsJustRestarted reports once. Equality against a string compares the device IMEI, so the
 * connection can be matched by that ID.
 */
namespace WelmeRel.Enfora
{
    using System;
    using System.Net.Sockets;

    using Privitix.Serialization;
    using Privitix.Nmea;
    using NLog;
    using Privitix.Collections;
    using WelmeRel.Online;
    using WelmeRel.Online.Net;
    using WelmeRel.Online.Net.Tcp;
    using WelmeRel.Online.Directory;

    public class EnforaTcpConnection : TcpConnection
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		private bool m_bRestarted = false;

		public EnforaTcpConnection(Socket socket)
            :base(socket)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new EnforaProtocol(this);
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            // make sure we have a binary AT command (see page 125)
            byte[] arrDataModified = arrData;
            // A payload starting with "AT" is rewritten as an EnforaBinaryAT frame; other data
            // passes through unchanged.
            if (arrData != null && arrData[0] == 0x41 /*A*/ && arrData[1] == 0x54 /*T*/)
            {
                EnforaBinaryAT binAT = new EnforaBinaryAT(arrData);
                arrDataModified = binAT.ToByteArray();
            }

            // send RawDataWrite if any changes were made to the data
            if (arrDataModified.Length != arrData.Length)
                TriggerRawDataToDevice(arrDataModified);

            base.DoProtocolToDevice(arrDataModified);
        }

        public override bool RestartPooledConnection(TcpConnection connNew, byte[] arrData)
        {
			// The flag is set before delegating, so IsJustRestarted sees the restart even if the
			// base call returns false.
			m_bRestarted = true;
			return base.RestartPooledConnection(connNew, arrData);
        }

		public bool IsJustRestarted
		{
			get
			{
				// Only return true once.
				bool bReturn = m_bRestarted;
				m_bRestarted = false;
				return bReturn;
			}
		}

        public override bool PoolConnection
        {
            get
            {
                return true; // allow pooling
            }
        }

        public override bool Equals(object obj)
        {
            bool bRet = false;
            // A string argument is matched against the IMEI ignoring case, so "abc123" equals IMEI
            // "ABC123"; other objects, or a connection with no IMEI yet, fall back to base
            // equality.
            if (obj != null && obj is string && Device != null && Device.IMEI != null)
            {
                bRet = string.Compare((string)obj, Device.IMEI, true, System.Globalization.CultureInfo.InvariantCulture) == 0;
            }
            else
            {
                bRet = base.Equals(obj);
            }
            return bRet;
        }

        public override int GetHashCode()
        {
            return Device != null && Device.IMEI != null ? Device.IMEI.GetHashCode() : base.GetHashCode();
        }
    }
}
