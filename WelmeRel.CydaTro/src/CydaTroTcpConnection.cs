using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Privitix.Threading;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// TCP connection of a CydaTro unit, pooled by unit ID. Data to the unit is made ready for its
    /// format: in ASCII format it ends in CR LF; in binary format AT commands go in an AT command
    /// frame (see CydaTroBinaryBase). While the protocol blocks it, data to the unit is queued and
    /// sent on FlushToDevice.
    /// </summary>
    public class CydaTroTcpConnection : TcpPoolConnection, IBlockToDevice
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        private static byte[] m_arrAtPrefix = Encoding.ASCII.GetBytes("AT$");

        private bool m_bBlockToDevice = false;
        private List<byte[]> m_listBlocked = new List<byte[]>();
        private object m_oBlockLock = new object();
        private int m_iTransactionID = 0;

        public CydaTroTcpConnection(Socket socket) : base(socket) { }

        protected override Protocol CreateProtocol()
        {
            return new CydaTroProtocol(this);
        }

        public bool BlockToDevice
        {
            get { return m_bBlockToDevice; }
            set { m_bBlockToDevice = value; }
        }

        /// <summary>
        /// Sends what was queued while blocked, in order.
        /// </summary>
        public void FlushToDevice()
        {
            List<byte[]> listToSend;
            using (TimedLock.Lock(m_oBlockLock))
            {
                listToSend = new List<byte[]>(m_listBlocked);
                m_listBlocked.Clear();
            }
            foreach (byte[] arrData in listToSend)
            {
                base.DoProtocolToDevice(arrData);
            }
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            byte[] arrToDevice = arrData;
            CydaTroProtocol protocol = Protocol as CydaTroProtocol;
            if (protocol != null)
            {
                if (protocol.IsBinaryProtocol && m_IsAtCommand(arrData))
                {
                    arrToDevice = m_BuildAtFrame(arrData);
                    TriggerRawDataToDevice(arrToDevice);
                }
                else
                {
                    arrToDevice = protocol.CheckCrLf(arrData);
                }
            }

            using (TimedLock.Lock(m_oBlockLock))
            {
                if (m_bBlockToDevice)
                {
                    m_listBlocked.Add(arrToDevice);
                    return;
                }
            }
            base.DoProtocolToDevice(arrToDevice);
        }

        private static bool m_IsAtCommand(byte[] arrData)
        {
            if (arrData == null || arrData.Length < m_arrAtPrefix.Length)
                return false;
            for (int i = 0; i < m_arrAtPrefix.Length; i++)
            {
                if (arrData[i] != m_arrAtPrefix[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Transaction ID (2), type 0x01 (AT command), direction 0x00 (to the unit), length (2),
        /// then the command without line end.
        /// </summary>
        private byte[] m_BuildAtFrame(byte[] arrCommand)
        {
            string strCommand = Encoding.ASCII.GetString(arrCommand).TrimEnd('\r', '\n');
            byte[] arrText = Encoding.ASCII.GetBytes(strCommand);
            int iTransactionID = (++m_iTransactionID) & 0xFFFF;
            byte[] arrFrame = new byte[6 + arrText.Length];
            arrFrame[0] = (byte)(iTransactionID >> 8);
            arrFrame[1] = (byte)iTransactionID;
            arrFrame[2] = CydaTroBinaryParser.TYPE_AT;
            arrFrame[3] = CydaTroBinaryBase.TO_UNIT;
            arrFrame[4] = (byte)(arrText.Length >> 8);
            arrFrame[5] = (byte)arrText.Length;
            System.Array.Copy(arrText, 0, arrFrame, 6, arrText.Length);
            return arrFrame;
        }
    }
}
