namespace WelmeRel.Jalterex
{
    using System;
    using System.Text;
    using Privitix.Buffer;
    using Privitix.Reflection;
    using Privitix.Profiling;
    using Privitix.Nmea;

    public enum DeviceDefEnum
    {
        Default,
        FMB920
    }

    /// <summary>
    /// Parses Jalterex UDP bytes
    /// </summary>
    public class TelUdpParser : IPoolParser
    {
        /// <summary>
        /// Write resets the buffer, so it only ever holds the current datagram.
        /// </summary>
        private Privitix.Buffer.Circular _cirBuf = new Circular(2048);
        private string _strIMEI = null;
        private int _iPacketLength = 0;
        private int _iPacketID = 0; // Byte array[2]
        private int _iPacketType = 0;
        private int _iAvlPacketID = 0;
        private int _iAvlPacketCount = 0;//#Data in AVL
        private int _iAvlPacketProcessed = 0;//#Data proccessed
        private int _iCodecID = 0;

        byte[] _arrAvlData = null;
        int _iAvlDataIndex = 0;

        PropertyNamespace _propNS = PropertyNamespace.Default;
        DeviceDefEnum _usedDeviceDef = DeviceDefEnum.Default;

        /// <summary>
        /// Write bytes to the parser.
        /// </summary>
        /// <param name="arrData">Data bytes array</param>
        /// <returns>Number of bytes written</returns>
        public int Write(byte[] arrData)
        {
            // No bytes carry over between datagrams; each Write starts parsing from scratch.
            _cirBuf.Reset();

            _cirBuf.Write(arrData);

            // Reset if any of the earlier lengths were wrong
            _iPacketLength = 0;

            return arrData.Length;
        }

        /// <summary>
        /// Just check the packet size
        /// </summary>
        /// <param name="arrData">Received data</param>
        /// <returns>True if the packet is big enough to incule UDP headers</returns>
        static public bool IsUdpPackage(byte[] arrData)
        {
            bool bIsUdp = false;
            // Needs more than 20 bytes, and the big-endian length in the first two bytes must
            // equal the rest of the datagram. For example, 0x00 0x30 (48) means a 50-byte
            // datagram.
            if (arrData != null && arrData.Length > 20)
            {
                int iPacketLength = arrData[0] * 256 + arrData[1];
                if (iPacketLength + 2 == arrData.Length) bIsUdp = true;
            }
            return bIsUdp;
        }

        /// <summary>
        /// Gets the IMEI of the device
        /// </summary>
        public string IMEI
        {
            get
            {
                // The header is parsed once per datagram, only when more than 25 bytes are
                // buffered. After that _iPacketLength is nonzero and the cached IMEI is returned.
                if (_iPacketLength == 0 && _cirBuf.UsedLength > 25)
                {
                    _iPacketLength = _cirBuf.ReadShort(true);
                    // A length that disagrees with the bytes left clears the buffer and the IMEI.
                    if (_iPacketLength != _cirBuf.UsedLength) { Reset(); return null;} 
                    _iPacketID = _cirBuf.ReadShort(true);
                    _iPacketType = _cirBuf.ReadByte();
                    _iAvlPacketID = _cirBuf.ReadByte();
                    int iIMEILength = _cirBuf.ReadShort(true);
                    // If the IMEI length exceeds the remaining bytes, a previously parsed IMEI is
                    // kept. Otherwise the buffer is dropped.
                    if (iIMEILength > _cirBuf.UsedLength - 2) { if (_strIMEI == null) _cirBuf.Reset(); return _strIMEI;}

                    // string        uint8*3            string
                    // byte          byte[3]            (IMEI length + IMEI string)

                    byte[] arrIMEI = _cirBuf.Read(iIMEILength);
                    _strIMEI = Encoding.ASCII.GetString(arrIMEI);
                    ulong iID = 0;
                    // The IMEI must parse as a ulong. If it does not, the buffer and IMEI are
                    // cleared.
                    if (!ulong.TryParse(_strIMEI, out iID) || _strIMEI.Length != iIMEILength)
                    {
                        _strIMEI = null;
                        _cirBuf.Reset();
                        return null; //could not be parsed as imei
                    }

                    // Codec and record count come right after the IMEI. The rest of the datagram
                    // is copied out as the AVL body.
                    _iCodecID = _cirBuf.ReadByte();
                    _iAvlPacketCount = _cirBuf.ReadByte();

                    _iAvlPacketProcessed = 0;
                    _iAvlDataIndex = 0;                    
                    //Read all data, next packet will skip to ReadBuffer()
                    _arrAvlData = _cirBuf.Read(_cirBuf.UsedLength);
                }

                if (_strIMEI == null) _cirBuf.Reset();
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
        /// Return the "response datagram" to the device
        /// </summary>
        /// <returns>The ACK datagram, or null if there is nothing to acknowledge</returns>
        public byte[] GetACK()
        {

            byte[] arrData = null;
            // Only after a header was parsed, and only for packet types 0 and 1. Any other type
            // gets no ACK.
            if (_iPacketLength != 0 && (_iPacketType == 0 || _iPacketType == 1))
            {
                // Length 5 follows, then the packet ID big-endian, 0x01, the AVL packet ID and the
                // record count. For example, ID 0x1234, AVL ID 7 and 3 records give 00 05 12 34 01
                // 07 03.
                arrData = new byte[7];
                arrData[0] = 0x00;
                arrData[1] = 0x05;
                arrData[2] = (byte)((_iPacketID >> 8) & 0x00FF);
                arrData[3] = (byte)((_iPacketID >> 0) & 0x00FF);
                arrData[4] = 0x01;
                arrData[5] = (byte)(_iAvlPacketID & 0x00FF);
                arrData[6] = (byte)(_iAvlPacketCount & 0x00FF);
            }
            return arrData;
        } 

        /// <summary>
        /// Resets the parser state, cleaning all buffered data and freeing te IMEI
        /// </summary>
        public void Reset()
        {
            _cirBuf.Reset();
            _iPacketLength = 0;
            _strIMEI = null;
        }

        public TelPacket NextPacket()
        {
            TelPacket tp = null;
            // The IMEI getter must run first, because it parses the header and fills _arrAvlData.
            string strImei = IMEI; //Query the IMEI, _arrAvlData is set when _strImei is ready
            if (_iAvlPacketCount > _iAvlPacketProcessed)
            {
                // The Codec 8 class depends on the namespace. Default, FM5300_KLN200 and FM5302
                // all use TelPacketCodec8 with the device definition.
                if (_iCodecID == (int)TelCodec.Codec8)
                {
                    if (_propNS == PropertyNamespace.OBDII)
                        tp = new TelPacketCodecODBII();
                    else if (_propNS == PropertyNamespace.FM5300_LVCAN200)
                        tp = new TelPacketCodecFM5300LVCAN200();
                    else if (_propNS == PropertyNamespace.AT1200)
                        tp = new TelPacketCodecAT1200();
                    else
                        tp = new TelPacketCodec8(UsedDeviceDef);
                }
                else if (_iCodecID == (int)TelCodec.Codec7)
                {
                    tp = new TelPacketCodec7();
                }
                else
                {
                    // Any codec other than 7 or 8 throws. The UDP protocol path catches this only
                    // when a session exists.
                    throw new FormatException("Unknown codec");
                }
                // ParseData returns the bytes consumed, so the next record starts right after this
                // one.
                _iAvlDataIndex += tp.ParseData(_arrAvlData, _iAvlDataIndex);
                _iAvlPacketProcessed++;                                
            }

            return tp;
        }

        public byte[] ReadBuffer()
        {
            throw new NotSupportedException();
        }
    }
}
