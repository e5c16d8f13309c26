namespace WelmeRel.Jalterex
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using Privitix.Buffer.CRC;
    using Privitix.Nmea;

    /// <summary>
    /// Parses the Jalterex TCP stream. The device first sends its IMEI (2-byte length, then the
    /// digits) and waits for the 0x01 accept; then it sends packets framed as a 4-byte preamble,
    /// 4-byte big-endian data length, the data (codec ID, record count, records, record count) and
    /// a 4-byte CRC-16 of the data. Codec 8 and codec 7 packets carry AVL records (acknowledged with
    /// their record count, see PacketCount), codec 12 packets command replies and Garmin data, and
    /// codec 10 packets Garmin data.
    /// </summary>
    public class TelTcpParser : IPoolParser
    {
        private const int MAX_PACKET_LENGTH = 65536;

        private List<byte> _lstBuffer = new List<byte>();
        private Queue<TelPacket> _queuePackets = new Queue<TelPacket>();
        private string _strIMEI = null;
        private int _iPacketCount = 0;

        PropertyNamespace _propNS = PropertyNamespace.Default;
        DeviceDefEnum _usedDeviceDef = DeviceDefEnum.Default;

        /// <summary>
        /// Write bytes to the parser.
        /// </summary>
        /// <param name="arrData">Data bytes array</param>
        /// <returns>Number of bytes written</returns>
        public int Write(byte[] arrData)
        {
            if (arrData == null) return 0;

            _lstBuffer.AddRange(arrData);
            _iPacketCount = 0;
            return arrData.Length;
        }

        /// <summary>
        /// Gets the IMEI of the device, once its login packet has been received; null until then
        /// and when the data is not a login packet. The device sends nothing after the login packet
        /// before it is accepted, so a login packet followed by more data (the encrypted stream's
        /// handshake, see TelTcpParserEncrypted) is not one.
        /// </summary>
        public string IMEI
        {
            get
            {
                if (_strIMEI == null && _lstBuffer.Count > 2)
                {
                    int iIMEILength = _lstBuffer[0] * 256 + _lstBuffer[1];
                    if (iIMEILength > 0 && iIMEILength <= 20 && _lstBuffer.Count == 2 + iIMEILength)
                    {
                        byte[] arrIMEI = _lstBuffer.GetRange(2, iIMEILength).ToArray();
                        string strIMEI = Encoding.ASCII.GetString(arrIMEI);
                        ulong iID = 0;
                        if (ulong.TryParse(strIMEI, out iID) && strIMEI.Length == iIMEILength)
                        {
                            _strIMEI = strIMEI;
                            _lstBuffer.RemoveRange(0, 2 + iIMEILength);
                        }
                    }
                }
                return _strIMEI;
            }
        }

        public PropertyNamespace PropertyNamespace
        {
            get { return _propNS; }
            set { _propNS = value; }
        }

        public DeviceDefEnum UsedDeviceDef
        {
            get { return _usedDeviceDef; }
            set { _usedDeviceDef = value; }
        }

        /// <summary>
        /// Number of AVL records in the packets parsed since the last Write; the device expects
        /// it back as a 4-byte big-endian acknowledgement.
        /// </summary>
        public int PacketCount
        {
            get { return _iPacketCount; }
        }

        /// <summary>
        /// Resets the parser state, cleaning all buffered data and freeing the IMEI
        /// </summary>
        public void Reset()
        {
            _lstBuffer.Clear();
            _queuePackets.Clear();
            _strIMEI = null;
        }

        /// <summary>
        /// Takes the buffered bytes out of the parser.
        /// </summary>
        public byte[] ReadBuffer()
        {
            byte[] arrBuffer = _lstBuffer.ToArray();
            _lstBuffer.Clear();
            return arrBuffer.Length > 0 ? arrBuffer : null;
        }

        /// <summary>
        /// The next packet (one AVL record, command reply or Garmin data), or null when no complete
        /// packet is buffered.
        /// </summary>
        public TelPacket NextPacket()
        {
            while (_queuePackets.Count == 0)
            {
                byte[] arrData = _NextFrame();
                if (arrData == null)
                {
                    return null;
                }
                _ParseFrame(arrData);
            }
            return _queuePackets.Dequeue();
        }

        /// <summary>
        /// Takes the data of the next complete packet out of the buffer, after checking its CRC.
        /// </summary>
        private byte[] _NextFrame()
        {
            if (_lstBuffer.Count < 8)
            {
                return null;
            }

            byte[] arrHeader = _lstBuffer.GetRange(0, 8).ToArray();
            int iLength = ParseInt32(arrHeader, 4);
            if (iLength < 2 || iLength > MAX_PACKET_LENGTH)
            {
                _lstBuffer.Clear();
                throw new TelParserException(String.Format("Invalid packet length {0}", iLength));
            }
            if (_lstBuffer.Count < 8 + iLength + 4)
            {
                return null;
            }

            byte[] arrData = _lstBuffer.GetRange(8, iLength).ToArray();
            byte[] arrCrc = _lstBuffer.GetRange(8 + iLength, 4).ToArray();
            _lstBuffer.RemoveRange(0, 8 + iLength + 4);

            uint uiCrc = ParseUInt32(arrCrc, 0);
            ushort usCrc = new Crc16().Calc(arrData, 0, arrData.Length);
            if ((uiCrc & 0xFFFF) != usCrc)
            {
                throw new TelParserException(String.Format("CRC error, received 0x{0:X4}, calculated 0x{1:X4}", uiCrc, usCrc));
            }
            return arrData;
        }

        /// <summary>
        /// Queues the packets of one frame: codec ID, record count, records, record count.
        /// </summary>
        private void _ParseFrame(byte[] arrData)
        {
            TelCodec codec = (TelCodec)arrData[0];
            int iCount = arrData[1];
            TelPacket tp;

            try
            {
                switch (codec)
                {
                    case TelCodec.Codec8:
                    case TelCodec.Codec7:
                        int iIndex = 2;
                        for (int i = 0; i < iCount; i++)
                        {
                            tp = _CreateAvlPacket(codec);
                            iIndex += tp.ParseData(arrData, iIndex);
                            _queuePackets.Enqueue(tp);
                        }
                        _iPacketCount += iCount;
                        break;
                    case TelCodec.Codec12:
                        tp = new TelPacketCodec12();
                        tp.ParseData(arrData, 2);
                        _queuePackets.Enqueue(tp);
                        break;
                    case TelCodec.Codec10:
                        tp = new TelPacketCodec10();
                        tp.ParseData(arrData, 2);
                        _queuePackets.Enqueue(tp);
                        break;
                    default:
                        throw new TelParserException(String.Format("Unknown codec 0x{0:X2}", (int)codec));
                }
            }
            catch (IndexOutOfRangeException err)
            {
                throw new TelParserException(String.Format("Truncated codec 0x{0:X2} packet", (int)codec), err);
            }
        }

        private TelPacket _CreateAvlPacket(TelCodec codec)
        {
            if (codec == TelCodec.Codec7)
            {
                return new TelPacketCodec7();
            }
            switch (_propNS)
            {
                case PropertyNamespace.OBDII:
                    return new TelPacketCodecODBII();
                case PropertyNamespace.FM5300_LVCAN200:
                    return new TelPacketCodecFM5300LVCAN200();
                case PropertyNamespace.AT1200:
                    return new TelPacketCodecAT1200();
                default:
                    return new TelPacketCodec8(UsedDeviceDef);
            }
        }

        #region Big-endian readers

        public static long ParseInt64(byte[] arrData, int iStart)
        {
            return ((long)ParseUInt32(arrData, iStart) << 32) | ParseUInt32(arrData, iStart + 4);
        }

        public static int ParseInt32(byte[] arrData, int iStart)
        {
            return (arrData[iStart] << 24) | (arrData[iStart + 1] << 16) | (arrData[iStart + 2] << 8) | arrData[iStart + 3];
        }

        public static uint ParseUInt32(byte[] arrData, int iStart)
        {
            return (uint)ParseInt32(arrData, iStart);
        }

        /// <summary>
        /// Signed 16-bit value
        /// </summary>
        public static int ParseInt16(byte[] arrData, int iStart)
        {
            return (short)ParseUInt16(arrData, iStart);
        }

        public static int ParseUInt16(byte[] arrData, int iStart)
        {
            return (arrData[iStart] << 8) | arrData[iStart + 1];
        }

        /// <summary>
        /// 32-bit IEEE float
        /// </summary>
        public static float ParseFloat(byte[] arrData, int iStart)
        {
            byte[] arrFloat = new byte[] { arrData[iStart + 3], arrData[iStart + 2], arrData[iStart + 1], arrData[iStart] };
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(arrFloat);
            }
            return BitConverter.ToSingle(arrFloat, 0);
        }

        /// <summary>
        /// Time of the GH series: the low 30 bits are seconds since 2007-01-01 00:00 UTC (the top
        /// 2 bits are the priority).
        /// </summary>
        public static DateTime ParseDateTime2007(byte[] arrData, int iStart)
        {
            uint uiSeconds = ParseUInt32(arrData, iStart) & 0x3FFFFFFF;
            return new DateTime(2007, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(uiSeconds);
        }

        #endregion
    }
}
