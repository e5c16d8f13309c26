using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Base of the binary CydaTro messages. Every frame starts with the transaction ID (2 bytes),
    /// the message type (1 byte) and the direction (1 byte: 0x02 from the unit, 0x00 to it).
    /// Position reports (type 0x00) then hold the IMEI (8), the message ID (2) and the length of
    /// the data after their 16 header bytes (2); all other frames hold the length of the data
    /// after their 6 header bytes (2). Numbers are big-endian.
    /// A received message parses its frame in Parse (called from the constructor); a message to
    /// the unit builds it in Build.
    /// </summary>
    public abstract class CydaTroBinaryBase
    {
        /// <summary>
        /// Direction byte (offset 3) of frames from the unit.
        /// </summary>
        public const byte FROM_UNIT = 0x02;

        /// <summary>
        /// Direction byte (offset 3) of frames to the unit.
        /// </summary>
        public const byte TO_UNIT = 0x00;

        private byte[] m_arrData = null;
        private int m_iTransactionID = 0;
        private int m_iMessageLength = 0;
        private string m_strIMEI = null;
        private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
        private Dictionary<string, double> m_dicOneWire = new Dictionary<string, double>();
        private TrackPoint m_tp = null;

        /// <summary>
        /// A message to the unit, built by Build.
        /// </summary>
        protected CydaTroBinaryBase()
        {
        }

        /// <summary>
        /// A message from the unit: arrData is its frame.
        /// </summary>
        protected CydaTroBinaryBase(byte[] arrData)
        {
            Parse(arrData);
        }

        public int TransactionID
        {
            get { return m_iTransactionID; }
        }

        protected void SetTransactionID(int iTransactionID)
        {
            m_iTransactionID = iTransactionID;
        }

        /// <summary>
        /// Length of the whole frame.
        /// </summary>
        public int MessageLength
        {
            get { return m_iMessageLength; }
        }

        protected void SetMessageLength(int iLength)
        {
            m_iMessageLength = iLength;
        }

        /// <summary>
        /// The unit's IMEI, null when the frame carries none.
        /// </summary>
        public string IMEI
        {
            get { return m_strIMEI; }
        }

        protected void SetIMEI(string strIMEI)
        {
            m_strIMEI = strIMEI;
        }

        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }

        protected void SetTrackPoint(TrackPoint tp)
        {
            m_tp = tp;
        }

        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }

        /// <summary>
        /// A later value for the same name replaces the earlier one.
        /// </summary>
        protected void AddStatus(string strName, object oValue)
        {
            m_dicStatus[strName] = oValue;
        }

        /// <summary>
        /// One-wire sensor readings by sensor ID, as sent (tenths of a degree, 16 bit).
        /// </summary>
        public Dictionary<string, double> OneWire
        {
            get { return m_dicOneWire; }
        }

        protected void AddOneWire(string strSensorID, double dValue)
        {
            m_dicOneWire[strSensorID] = dValue;
        }

        /// <summary>
        /// Reads the common header: keeps the frame and its transaction ID.
        /// </summary>
        protected virtual void Parse(byte[] arrData)
        {
            m_arrData = arrData;
            m_iTransactionID = CydaTroBinaryParser.ParseUInt16(arrData, 0);
        }

        /// <summary>
        /// The frame of a message to the unit.
        /// </summary>
        protected abstract byte[] Build();

        /// <summary>
        /// The frame: as received, or as built.
        /// </summary>
        public byte[] ToByteArray()
        {
            if (m_arrData == null)
            {
                m_arrData = Build();
            }
            return m_arrData;
        }
    }
}
