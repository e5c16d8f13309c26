namespace WelmeRel.Jalterex
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Parses the AES-128 encrypted Jalterex TCP stream (i.e FM5400). The device opens with a
    /// handshake: 2-byte IMEI length, the IMEI digits, the 16-byte IV and a 16-byte test vector,
    /// which is the IMEI (zero padded to 16 bytes) encrypted with the device key; the key is the
    /// MD5 hash of the IMEI digits. A handshake whose test vector does not decrypt to the IMEI is
    /// not one, so IMEI stays null. Then every packet is a 4-byte big-endian length followed by
    /// that many bytes (a multiple of 16) encrypted in CBC mode with the key and IV; the plain text
    /// is a packet of the plain TCP stream (see TelTcpParser), zero padded to the block size.
    /// </summary>
    public class TelTcpParserEncrypted
    {
        private const int BLOCK_SIZE = 16;
        private const int MAX_PACKET_LENGTH = 65536;

        private List<byte> _lstBuffer = new List<byte>();
        private TelTcpParser _parser = new TelTcpParser();
        private string _strIMEI = null;
        private byte[] _arrKey = null;
        private byte[] _arrIV = null;
        private byte[] _arrTestVector = null;

        /// <summary>
        /// Write bytes to the parser.
        /// </summary>
        /// <param name="arrData">Data bytes array</param>
        /// <returns>Number of bytes written</returns>
        public int Write(byte[] arrData)
        {
            if (arrData == null) return 0;

            _lstBuffer.AddRange(arrData);
            return arrData.Length;
        }

        /// <summary>
        /// Gets the IMEI of the device once its handshake has been received and checked; null until
        /// then and when the data is not a handshake of an encrypted stream.
        /// </summary>
        public string IMEI
        {
            get
            {
                if (_strIMEI == null && _lstBuffer.Count > 2)
                {
                    int iIMEILength = _lstBuffer[0] * 256 + _lstBuffer[1];
                    int iHandshakeLength = 2 + iIMEILength + 2 * BLOCK_SIZE;
                    if (iIMEILength > 0 && iIMEILength <= BLOCK_SIZE && _lstBuffer.Count >= iHandshakeLength)
                    {
                        string strIMEI = Encoding.ASCII.GetString(_lstBuffer.GetRange(2, iIMEILength).ToArray());
                        ulong iID = 0;
                        if (ulong.TryParse(strIMEI, out iID) && strIMEI.Length == iIMEILength)
                        {
                            byte[] arrKey;
                            using (MD5 md5 = MD5.Create())
                            {
                                arrKey = md5.ComputeHash(Encoding.ASCII.GetBytes(strIMEI));
                            }
                            byte[] arrIV = _lstBuffer.GetRange(2 + iIMEILength, BLOCK_SIZE).ToArray();
                            byte[] arrTestVector = _lstBuffer.GetRange(2 + iIMEILength + BLOCK_SIZE, BLOCK_SIZE).ToArray();

                            byte[] arrExpected = new byte[BLOCK_SIZE];
                            Encoding.ASCII.GetBytes(strIMEI, 0, strIMEI.Length, arrExpected, 0);
                            byte[] arrDecrypted = AES128Algorithm.DecryptStringFromBytes(arrTestVector, arrKey, arrIV);

                            bool bMatch = arrDecrypted.Length == BLOCK_SIZE;
                            for (int i = 0; bMatch && i < BLOCK_SIZE; i++)
                            {
                                bMatch = arrDecrypted[i] == arrExpected[i];
                            }

                            if (bMatch)
                            {
                                _strIMEI = strIMEI;
                                _arrKey = arrKey;
                                _arrIV = arrIV;
                                _arrTestVector = arrTestVector;
                                _lstBuffer.RemoveRange(0, iHandshakeLength);
                            }
                        }
                    }
                }
                return _strIMEI;
            }
        }

        /// <summary>
        /// The IV of the stream, from the handshake
        /// </summary>
        public byte[] IV
        {
            get { return _arrIV; }
        }

        /// <summary>
        /// The test vector of the handshake
        /// </summary>
        public byte[] TestVector
        {
            get { return _arrTestVector; }
        }

        /// <summary>
        /// Number of AVL records in the packets decrypted since the last Write; acknowledged to the
        /// device.
        /// </summary>
        public int PacketCount
        {
            get { return _parser.PacketCount; }
        }

        /// <summary>
        /// True when the handshake is done and no part of a packet is waiting for more data, so the
        /// connection can be closed without losing anything.
        /// </summary>
        public bool CanBeDisconnected
        {
            get { return _strIMEI != null && _lstBuffer.Count == 0; }
        }

        /// <summary>
        /// Drops the buffered data; the IMEI, key and IV of the handshake stay, the stream goes on
        /// with them.
        /// </summary>
        public void Reset()
        {
            _lstBuffer.Clear();
            _parser.Reset();
        }

        /// <summary>
        /// The next packet (one AVL record, command reply or Garmin data), or null when no complete
        /// packet is buffered.
        /// </summary>
        public TelPacket NextPacket()
        {
            if (_strIMEI == null)
            {
                return null;
            }

            List<byte> lstPlain = new List<byte>();
            byte[] arrPlain;
            while ((arrPlain = _NextDecryptedPacket()) != null)
            {
                lstPlain.AddRange(arrPlain);
            }
            if (lstPlain.Count > 0)
            {
                _parser.Write(lstPlain.ToArray());
            }

            return _parser.NextPacket();
        }

        /// <summary>
        /// Takes the next complete encrypted packet out of the buffer and returns its plain text
        /// without the padding.
        /// </summary>
        private byte[] _NextDecryptedPacket()
        {
            if (_lstBuffer.Count < 4)
            {
                return null;
            }

            int iLength = TelTcpParser.ParseInt32(_lstBuffer.GetRange(0, 4).ToArray(), 0);
            if (iLength <= 0 || iLength > MAX_PACKET_LENGTH || iLength % BLOCK_SIZE != 0)
            {
                _lstBuffer.Clear();
                throw new TelParserException(String.Format("Invalid encrypted packet length {0}", iLength));
            }
            if (_lstBuffer.Count < 4 + iLength)
            {
                return null;
            }

            byte[] arrCipher = _lstBuffer.GetRange(4, iLength).ToArray();
            _lstBuffer.RemoveRange(0, 4 + iLength);

            byte[] arrPlain = AES128Algorithm.DecryptStringFromBytes(arrCipher, _arrKey, _arrIV);

            // preamble, data length, data, CRC
            int iPlainLength = arrPlain.Length >= 8 ? 8 + TelTcpParser.ParseInt32(arrPlain, 4) + 4 : -1;
            if (iPlainLength < 12 || iPlainLength > arrPlain.Length)
            {
                throw new TelParserException("Encrypted packet does not decrypt to a packet; wrong key?");
            }

            byte[] arrPacket = new byte[iPlainLength];
            Array.Copy(arrPlain, arrPacket, iPlainLength);
            return arrPacket;
        }
    }
}
