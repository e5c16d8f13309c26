/*
 * Builds the ten-byte acknowledgement that CalAmpLMU.Parse stores as its response when a report's
 * service type is 1, echoing that report's sequence number and message type.
 */
namespace WelmeRel.CalAmp.Base
{
    public class CalAmpBuilder
    {
        #region Constructor
        public CalAmpBuilder()
        {
        }
        #endregion

        public static byte[] BuildACK(int iSequenceNumber, int iMessageType)
        {
            byte[] arrResult = new byte[10];

            arrResult[0] = 0x02;
            arrResult[1] = 1;
            // Sequence number
            arrResult[2] = (byte)(iSequenceNumber >> 8);
            arrResult[3] = (byte)iSequenceNumber;
            // Message type
            arrResult[4] = (byte)iMessageType;
            // Reserved
            arrResult[5] = 0;
            arrResult[6] = 0;
            int iCrc = 0;
            arrResult[7] = (byte)iCrc;
            arrResult[8] = (byte)iCrc;
            arrResult[9] = (byte)iCrc;

            return arrResult;
        }
    }
}
