/*
 * Decodes a 0x01-format report that carries one packet of a picture. Parse fills read-only
 * properties for the serial number, packet total, picture number and raw image bytes. It finds the
 * section the same way as the GPRS report and wraps any failure in a FormatException.
 */
using System;
using WelmeRel.Online.Net;
using Privitix.Buffer.CRC;
using Privitix.Buffer;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Reflection;

namespace WelmeRel.BelroVel
{
    /* ++ Data format of type 0x01 ++ */
    public class BelroVel4ReportPicture : BelroVel4ReportBase
    {
        public BelroVel4ReportPicture(byte[] arrData)
            : base(arrData)
        {
        }

        private int pictureSerialNumber;

        public int PictureSerialNumber
        {
            get { return pictureSerialNumber; }
        }

        private int totalPackets;

        public int TotalPackets
        {
            get { return totalPackets; }
        }

        private byte[] pictureData;

        public byte[] PictureData
        {
            get { return pictureData; }
        }

        private int pictureNumber;

        public int PictureNumber
        {
            get { return pictureNumber; }
        }

        protected override void Parse(byte[] arrData)
        {
            try
            {
                // Must be 0x01
                int iIndex = BelroVel4Parser.ParseUInt16(arrData, 26) + 28;

                // The section holds a two-byte length, then the serial, total packets and picture
                // number as two-byte values, then the image bytes at offset 8. The image size is
                // the length minus 6, so a length of 106 copies 100 bytes.
                int iContentLength = BelroVel4Parser.ParseUInt16(arrData, iIndex) - 6;// 1. 01 (0x01) --1 byte 2. Transmited packets (same date will be transmited several times) --4 bytes 
  
                pictureSerialNumber = BelroVel4Parser.ParseUInt16(arrData, iIndex + 2);
                totalPackets = BelroVel4Parser.ParseUInt16(arrData, iIndex + 4);
                pictureNumber = BelroVel4Parser.ParseUInt16(arrData, iIndex + 6);
                pictureData = new byte[iContentLength];

                Buffer.BlockCopy(arrData, iIndex+8, pictureData, 0, iContentLength);
            }
            catch(Exception ex)
            {
                throw new FormatException("Could not parse binary message",ex);
            }
        }
    }
}
