/*
 * Decodes a binary-framed text message: the header and declared length are checked, then the ASCII
 * text, starting with the IMEI and a comma, is read. A binary timestamp follows the text. The
 * remaining text becomes the "Text" status, with a zero, invalid track point. Every exception,
 * including the FormatException from its own check, is rethrown wrapped.
 */
using System;
using System.Text;
using Privitix.Nmea;
using Privitix.Geo;


namespace WelmeRel.CydaTro
{
    public class CydaTroBinaryText : CydaTroBinaryBase
    {
        public CydaTroBinaryText(byte[] arrData) : base(arrData) { }

        public static bool IsText(byte[] arrData)
        {
            bool fIsText = false;

            if (arrData != null
                && arrData.Length >= 6
                && arrData[2] == CydaTroBinaryParser.TYPE_TEXT && arrData[3] == FROM_UNIT
                && arrData.Length >= 6 + CydaTroBinaryParser.ParseUInt16(arrData, 4) // Not enough data
                )
            {
                fIsText = true;
            }

            return fIsText;
        }

        protected override void Parse(byte[] arrData)
        {
            try
            {
                if (!IsText(arrData))
                {
                    throw new FormatException("Expected 0x02, 0x02 This is not a text report");
                }

                base.Parse(arrData);

                SetMessageLength(6 + CydaTroBinaryParser.ParseUInt16(arrData, 4));

                // With length field N, the text covers bytes 6 to 6+N−13 and the timestamp starts
                // at 6+N−12. For N = 40, bytes 6 to 33 are text and the timestamp starts at 34.
                string strText = Encoding.ASCII.GetString(arrData, 6, CydaTroBinaryParser.ParseUInt16(arrData, 4) - 12);

                // Without a comma, IndexOf returns −1, Substring throws and the catch below
                // rewraps the exception.
                int iIndexOfComma = strText.IndexOf(",");
                SetIMEI(strText.Substring(0, iIndexOfComma));
                strText = strText.Substring(iIndexOfComma + 1);


                DateTime dtTime = CydaTroBinaryParser.ParseDateTime(arrData, 6 + CydaTroBinaryParser.ParseUInt16(arrData, 4) - 12);

                SetTrackPoint(new TrackPoint(new Position(0, 0), null, dtTime, false));
                AddStatus("Text", strText);
            }
            catch (Exception ex)
            {
                throw new FormatException("Could parse binary data", ex);
            }
        }


        protected override byte[] Build()
        {
            throw new NotImplementedException();
        }
    }
}
