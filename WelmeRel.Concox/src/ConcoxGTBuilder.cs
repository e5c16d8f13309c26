/*
 * Builds a server command frame of 15 + n bytes: header, protocol 0x80, two length bytes, four
 * server-flag bytes, the command, a serial number, a checksum and stop bytes. A null flag or
 * serial array is zero-filled; a non-null one must hold at least four and two bytes respectively.
 */
namespace WelmeRel.Concox
{
    /**
     * Builder responsible for getting data ready for sending back to device.               
     **/
    public class ConcoxGTBuilder
    {
        public static byte[] WrapCommand(byte[] arrCommand, byte[] arrServerFlag, byte[] arrSerialNo)
        {
            // Example: a 3-byte command gives 18 bytes, with length byte 13, command length 7, the
            // command at 9 to 11, the serial at 12 and 13, and the checksum at 14 and 15.
            byte[] arrData = new byte[15 + arrCommand.Length];

            arrData[0] = 0x78;
            arrData[1] = 0x78;
            arrData[2] = (byte)(arrData.Length - 5);

            arrData[3] = 0x80;
            arrData[4] = (byte)(arrCommand.Length + 4);

            arrData[5] = (null == arrServerFlag) ? (byte)0x00 : arrServerFlag[0];
            arrData[6] = (null == arrServerFlag) ? (byte)0x00 : arrServerFlag[1];
            arrData[7] = (null == arrServerFlag) ? (byte)0x00 : arrServerFlag[2];
            arrData[8] = (null == arrServerFlag) ? (byte)0x00 : arrServerFlag[3];

            for (int i = 0; i < arrCommand.Length; i++)
            {
                arrData[i + 9] = arrCommand[i];
            }

            arrData[arrData.Length - 6] = (null == arrSerialNo) ? (byte)0x00 : arrSerialNo[0];
            arrData[arrData.Length - 5] = (null == arrSerialNo) ? (byte)0x00 : arrSerialNo[1];

            // Must run after every field is set, because the checksum covers bytes 2 through the
            // serial number.
            ConcoxGTChecksum.SetChecksum(arrData);

            arrData[arrData.Length - 2] = 0x0D;
            arrData[arrData.Length - 1] = 0x0A;

            return arrData;
        }
    }
}
