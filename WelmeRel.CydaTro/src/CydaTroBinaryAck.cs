using System;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Acknowledgement to the unit of a received message: a frame to the unit with the message's
    /// transaction ID and one data byte, 1 (received) or 0 (rejected).
    /// </summary>
    public class CydaTroBinaryAck : CydaTroBinaryBase
    {
        /// <summary>
        /// Message type (offset 2) of acknowledgements.
        /// </summary>
        public const byte TYPE_ACK = 0x07;

        private bool m_bAck = true;

        public CydaTroBinaryAck(int iTransactionID, bool bAck)
        {
            SetTransactionID(iTransactionID);
            m_bAck = bAck;
            SetMessageLength(7);
        }

        protected override byte[] Build()
        {
            byte[] arrFrame = new byte[7];
            arrFrame[0] = (byte)(TransactionID >> 8);
            arrFrame[1] = (byte)TransactionID;
            arrFrame[2] = TYPE_ACK;
            arrFrame[3] = TO_UNIT;
            arrFrame[4] = 0x00;
            arrFrame[5] = 0x01;
            arrFrame[6] = (byte)(m_bAck ? 1 : 0);
            return arrFrame;
        }
    }
}
