/*
 * Assembles an outgoing Jalneria binary frame from a prefix, the device ID digits, a 16-bit
 * command and data bytes, then fills in its length and CRC and caches the result. Setters mark the
 * builder dirty, and ToSentence rebuilds only then, so ToString and ToByteArray reuse the same
 * sentence. Changing only the ID does not mark it dirty, so SetID has to come before the first
 * build.
 */
using Privitix.Buffer.CRC;
using System;
using System.Collections.Generic;
using System.Text;

namespace WelmeRel.Jalneria
{
    public class JalneriaTcpBuilder
    {
        //Builds the Jalneria sentences to send to the device, multible $$X0000 Pos Rmc GPRMC or multiple %%X0000
        public void SetPrefix(string strPrefix)
        {
            m_strPrefix = strPrefix;
            m_bDirty = true;
        }
        public void SetID(string strID)
        {
            m_strID = strID;
            //Nothing more...
        }
        public void SetCommand(int iCommand)
        {
            m_iCommand = iCommand;
            m_bDirty = true;
        }
        public void AddData(byte bteData)
        {
            m_listData.Add(bteData);
            m_bDirty = true;
        }

        public JalneriaTcpSentence ToSentence()
        {
            try
            {
                if (m_bDirty)
                {
                    //Build the sentence, calculate length later
                    //Cant use Sentence.Insert() since prefix may be two chars and not one 
                    List<byte> listData = new List<byte>();
                    // The frame layout is the prefix, two length bytes, seven ID bytes, two
                    // command bytes, the data, two CRC bytes, then CR LF.
                    listData.AddRange(Encoding.ASCII.GetBytes(m_strPrefix));
                    //Add length placeholder(2 bytes)
                    listData.Add(0x0);
                    listData.Add(0x0);
                    // ID nybbles that are not used stay 0xF, which ParseJalneriaID skips when
                    // decoding.
                    for (int i = 0; i < 7; ++i)
                    {
                        //Put 0xFF as ID!
                        listData.Add(0xff);
                    }
                    if (!string.IsNullOrEmpty(m_strID))
                    {
                        // Digits are packed two per byte, high nybble first, by ANDing into 0xFF;
                        // for example, ID "12" makes byte 4 equal 0x12. A non-digit character
                        // throws and ends up as a FormatException.
                        for (int i = 0; i < m_strID.Length; ++i)
                        {
                            //Fillin the ID
                            string ch = m_strID.Substring(i, 1);
                            int iNo = int.Parse(ch);
                            int iByte = listData[4 + i / 2];
                            if (i % 2 == 0)
                                listData[4 + i / 2] = (byte)(iByte & ((iNo << 4) + 0xF));
                            else
                                listData[4 + i / 2] = (byte)(iByte & (iNo + 0xF0));
                            
                        }
                    }
                    listData.Add((byte)(m_iCommand >> 8));
                    listData.Add((byte)m_iCommand);
                    listData.AddRange(m_listData);
                    //Add CRC placeholder
                    listData.Add(0);
                    listData.Add(0);
                    listData.Add(0x0D);
                    listData.Add(0x0A);

                    byte[] arrData = listData.ToArray();

                    //Calculate length of sentence
                    arrData[2] = (byte)(arrData.Length >> 8);
                    // The length counts the whole frame, including the prefix and CR LF. A login
                    // acknowledgement with one data byte is 2+2+7+2+1+2+2 = 18 bytes, so the
                    // length bytes read 0x00 0x12.
                    arrData[3] = (byte)arrData.Length;

                    //Calc CRC16
                    CrcCCITT crc16Calc = new CrcCCITT();
                    // The CRC-CCITT covers everything before the CRC placeholder, including the
                    // length just written. It is stored big-endian in the two bytes before CR LF.
                    int iCRC = crc16Calc.Calc(arrData, 0, arrData.Length - 4);
                    arrData[arrData.Length - 4] = (byte)(iCRC >> 8);
                    arrData[arrData.Length - 3] = (byte)iCRC;

                    m_meiSen = new JalneriaTcpSentence(arrData);
                    
                    m_bDirty = false;
                }
            }
            catch (Exception exc)
            {
                throw new FormatException("Could not builde Jalneria sentence", exc);
            }
            return m_meiSen;
        }

        public override string ToString()
        {
            return ToSentence().ToString();
        }
        public byte[] ToByteArray()
        {
            return ToSentence().ToByteArray();
        }

        string m_strPrefix = "@@";
        string m_strID = "";
        int m_iCommand = 0;
        List<byte> m_listData= new List<byte>();
      
        bool m_bDirty = true;
        JalneriaTcpSentence m_meiSen = null;
    }
}
