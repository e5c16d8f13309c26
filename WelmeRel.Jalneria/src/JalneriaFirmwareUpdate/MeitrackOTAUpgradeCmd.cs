/*
 * Drives an over-the-air firmware upgrade of a tracker as a chain of request and reply steps, each
 * reply advancing a string state. Execute sends the FC5 device check, and PendingCommit passes
 * every later reply with the current state to DoCommand, which checks that the reply names the
 * awaited command, sends the next frame and reports progress with the next state name. The
 * firmware file named by the server parameter is read once and sent in chunks sized by the
 * device's authorization reply, each new offset taken from the device's acknowledgement. After the
 * last chunk the device's checksum is compared with a byte sum of the file, which leads either to
 * starting or to cancelling the update. Every outgoing frame uses the same ASCII envelope closed
 * by '*', two hex checksum characters and CR LF.
 */
using System;
using System.IO;
using System.Text;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Command.DAO;
using Privitix.Text;
using NLog;
using Privitix.Nmea;

namespace WelmeRel.Jalneria.JalneriaFirmwareUpdate
{
    [Loadable(Installable = true, Description = "_UpgradeMeitrackFirmware Command")]
    public class MeitrackOTAUpgradeCmd : ConfigCmd
    {
        public override string Namespace
        {
            get
            {
                return "Jalneria";
            }
        }

        public override string Name
        {
            get
            {
                // all built-in commands are prefixed with an underscore to
                // distinguish them from user-created commands.
                return "_UpgradeMeitrackFirmware";
            }
        }

        public override bool RequiresAck
        {
            get { return true; }
        }

        /// <summary>
        /// Looks up this command's stored record by Namespace and Name, then registers its ID for
        /// the tcp channel on the device definition whose name MVT800DeviceDefinition gives, and
        /// saves that definition. Any failure is logged and rethrown, so the exception still
        /// reaches the caller.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            base.Install(typeInfo);
            // register the command.
            try
            {
                GateCmdDAOSQL cmdDAO = GateDAOFactory.GetDAOFactory().GetGateCmdDAO() as GateCmdDAOSQL;

                cmdDAO.LoadByName(this.Namespace, this.Name);

                DeviceDefinitionDAOSQL devDefDAO = GateDAOFactory.GetDAOFactory().GetDeviceDefinitionDAO() as DeviceDefinitionDAOSQL;
                MVT800DeviceDefinition devdef = new MVT800DeviceDefinition();
                devDefDAO.LoadByName(devdef.Name);
                devDefDAO.RegisterCommand(cmdDAO.ID, new string[] { "tcp" }, false);
                devDefDAO.Update();
            }
            catch (Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger().ErrorException("_UpgradeMeitrackFirmware.Install failed", e);
                throw;
            }
        }
        
        /// <summary>
        /// Largest number of firmware bytes put in one FC1 frame. The 1408 default is replaced by
        /// the size the device returns in its FC0 reply before any chunk is sent.
        /// </summary>
        int iMaxDataPacketSize = 1408;
        /// <summary>
        /// Whole firmware file, loaded on the first SendOTAData call and reused for later chunks
        /// and for the FC2 checksum request and comparison.
        /// </summary>
        byte[] fileData = null;

        /// <summary>
        /// Starts the chain without a device reply: DoCommand in state FC5 sends the device code
        /// check and moves on to FC5_response.
        /// </summary>
        protected override void Execute()
        {
            UpdateProgress(1, 10, "Waiting for device to connect...", "connect");
            //Send "Check device code" command
            DoCommand(null, "FC5");
        }

        /// <summary>
        /// Handles one device reply, then reports the command as finished once StepCurrent equals
        /// StepMax. Each branch of DoCommand that ends in the completed state calls UpdateProgress
        /// with 10 of 10, while the other steps report fewer than 10.
        /// </summary>
        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            DoCommand(oDeviceData, strCustomState);
            return StepCurrent == StepMax ? true : false;
        }

        /// <summary>
        /// strCustomState names the reply expected next, and each UpdateProgress call passes the
        /// name of the state that follows. A reply whose field 2 does not match the awaited command
        /// code, or a null reply outside state FC5, matches no branch, so nothing is sent and no
        /// progress is reported.
        /// </summary>
        private void DoCommand(object oDeviceData, string strCustomState)
        {
            NLog.LogManager.GetCurrentClassLogger().Info("oDeviceData = {0}, strCustomState = {1}", oDeviceData, strCustomState);

            //Receive the ota parameters
            TemplateVariable param = GetParameter("server");
            // The server value is used three ways: as a local file path for ReadFile, in full as
            // the FC7 argument, and cut to its last path segment for FC6.
            string strServer = param.Value;            

            // A null state is rejected before any frame is built, while a missing OutgoingDevice
            // just ends the call without sending anything.
            if (strCustomState == null)
                throw new System.ArgumentException("CustomState was unexpected null");

            if (OutgoingDevice == null)
                return;

            byte[] data = null;
            // The direct cast throws InvalidCastException if the reply is not a Sentence.
            Sentence sentence = (oDeviceData != null) ? (Sentence)oDeviceData : null;

            if (strCustomState == "FC5")
            {
                /////////////////////////////////
                //Command 1 check device
                /////////////////////////////////
                data = CheckDeviceCode();
                SendToDevice(data, "tcp", true);
                UpdateProgress(2, 10, "Checking the device code...", "FC5_response");
            }
            else if (strCustomState == "FC5_response" && sentence != null && sentence.GetField(2).CompareTo("FC5") == 0)
            {
                //Command 2 check firmware
                /////////////////////////////////
                data = CheckFirmwareVersion(strServer.Substring(strServer.LastIndexOfAny(new char[] { '\\', '/' }) + 1));
                // The FC6 argument is the text after the last '\' or '/' of the server value, so
                // fw/update.bin gives update.bin. With no separator LastIndexOfAny returns -1 and
                // the whole value is kept.
                SendToDevice(data, "tcp", true);
                UpdateProgress(3, 10, "Checking firmware version...", "FC6_response");
            }
            else if (strCustomState == "FC6_response" && sentence != null && sentence.GetField(2).CompareTo("FC6") == 0)
            {
                // Field 3 of the FC6 reply decides the path: OK continues to FC7, 1 and 2 finish
                // the command at step 10, and anything else throws.
                string response = sentence.GetField(3);
                if (response.CompareTo("OK") == 0)
                {
                    //Command 3 ota server
                    /////////////////////////////////
                    data = SetOTAServer(strServer);
                    SendToDevice(data, "tcp", true);
                    UpdateProgress(4, 10, "Setting the OTA Server...", "FC7_response");
                }
                else if (response.CompareTo("1") == 0)
                {
                    UpdateProgress(10, 10, "Device firmware up to date", "completed");
                }
                else if (response.CompareTo("2") == 0)
                {
                    UpdateProgress(10, 10, "The OTA file does not map the tracker", "completed");
                }
                else
                {
                    throw new WelmeRel.Online.GateCmdException("Checking the firmware version error: Unknown response.");
                }
            }
            else if (strCustomState == "FC7_response" && sentence != null && sentence.GetField(2).CompareTo("FC7") == 0)
            {
                // Only an OK in field 3 moves on to authorization; any other value sends nothing
                // and leaves progress where it was.
                string response = sentence.GetField(3);
                if (response.CompareTo("OK") == 0)
                {
                    //Command 4 authorizing ota update
                    /////////////////////////////////
                    data = AuthorizingOTAUpdate();
                    SendToDevice(data, "tcp", true);
                    UpdateProgress(5, 10, "Authorizing the OTA Update...", "FC0_response");
                }
                else if (response.CompareTo("OTA") == 0)
                {

                }
            }
            else if (strCustomState == "FC0_response" && sentence != null && sentence.GetField(2).CompareTo("FC0") == 0)
            {
                // In the FC0 reply, field 4 must be OK and field 5 gives the chunk size the device
                // accepts.
                if (sentence.GetField(4).CompareTo("OK") == 0)
                {
                    //Command 5 send firmware
                    /////////////////////////////////
                    int iPacketSize;
                    // The size must parse and lie in 1..32767 because SendOTAData writes each
                    // chunk length as a two-byte short, and a size of 0 or less would never
                    // advance through the file.
                    if (!int.TryParse(sentence.GetField(5), out iPacketSize) || iPacketSize <= 0 || iPacketSize > short.MaxValue)
                    {
                        throw new GateCmdException("OTA Authorization error.");
                    }
                    iMaxDataPacketSize = iPacketSize;

                    // The first chunk always starts at offset 0, and a return of 1 means a frame
                    // was sent. An empty file returns 2 and ends in the exception below.
                    if (SendOTAData(strServer, 0) == 1)
                    {
                        UpdateProgress(6, 10, "Sending OTA data from the platform...", "FC1_response");
                    }
                    else
                    {
                        throw new GateCmdException("Sending OTA data failed.");
                    }
                }
                else
                {
                    throw new GateCmdException("OTA Authorization error.");
                }
            }
            else if (strCustomState == "FC1_response" && sentence != null && sentence.GetField(2).CompareTo("FC1") == 0)
            {
                // A NOT in field 3 ends the upgrade with an error; any other value is read as a
                // progress string.
                if (sentence.GetField(3).CompareTo("NOT") == 0)
                {
                    throw new GateCmdException("OTA unauthorized or authorization timeout.");
                }
                else
                {
                    string progress = sentence.GetField(3);
                    int othermessage = 0;
                    // Field 3 is fixed-width decimal text: characters 0-7 are the acknowledged
                    // offset, 8-11 the chunk length and 12-13 a flag that must be 1. For example,
                    // 00001408140801 gives offset 1408, length 1408 and flag 1, so the next chunk
                    // starts at 2816. A string shorter than 14 characters leaves the flag at 0 and
                    // fails.
                    if (progress != null && progress.Length >= 14)
                        int.TryParse(progress.Substring(12, 2), out othermessage);

                    if (othermessage == 1)
                    {
                        int iIndex;
                        int iLength;
                        if (!int.TryParse(progress.Substring(0, 8), out iIndex) || !int.TryParse(progress.Substring(8, 4), out iLength) || iIndex < 0 || iLength < 0)
                        {
                            throw new GateCmdException("Sending OTA data failed.");
                        }
                        // The next offset is the end of the acknowledged chunk. For a 3000-byte
                        // file and 1408-byte chunks, frames go out at offsets 0, 1408 and 2816
                        // (184 bytes), and offset 3000 returns 2, which requests the checksum
                        // instead of another chunk.
                        int iRet = SendOTAData(strServer, iIndex + iLength);
                        if (iRet == 1)
                        {
                            // The step stays at 6 for every chunk, so progress does not move
                            // during the transfer.
                            UpdateProgress(6, 10, "Sending OTA data from the platform...", "FC1_response");
                        }
                        else if (iRet == 2)
                        {
                            //Command 6 OTA data checksum
                            /////////////////////////////////
                            data = OTADataChecksum(0, fileData.Length);
                            // The checksum is requested over the whole file, from index 0 for
                            // fileData.Length bytes.
                            SendToDevice(data, "tcp", true);
                            UpdateProgress(7, 10, "Obtaining OTA Data Checksum...", "FC2_response");
                        }
                    }
                    else
                    {
                        throw new GateCmdException("Sending OTA data failed.");
                    }
                }
            }
            else if (strCustomState == "FC2_response" && sentence != null && sentence.GetField(2).CompareTo("FC2") == 0)
            {
                if (sentence.GetField(3).CompareTo("NOT") == 0)
                {
                    throw new GateCmdException("OTA Authorization error.");
                }
                else
                {
                    // The expected value is the file's byte sum as uppercase hex without padding,
                    // turned into the hex codes of those ASCII characters. For example, a sum of
                    // 0x3A gives "3A" and then "33 41". Spaces are removed from both sides before
                    // comparing.
                    string str1 = BitConverter.ToString(Encoding.ASCII.GetBytes(CalcCRC(fileData).ToString("X"))).Replace("-", " ");

                    if (str1.Replace(" ", string.Empty) == sentence.GetField(3).Replace(" ", string.Empty))
                    {
                        //Command 7 Start
                        /////////////////////////////////
                        data = StartOTAUpdate();
                        SendToDevice(data, "tcp", true);
                        UpdateProgress(8, 10, "Starting the OTA Update...", "FC3_response");
                    }
                    else
                    {
                        // On a mismatch both values are logged and the update is cancelled instead
                        // of started; the FC4 reply then ends the command.
                        NLog.LogManager.GetCurrentClassLogger().Info("File CRC = {0}, Check CRC = {1}", str1, sentence.GetField(3));

                        //Command 7 cancel
                        /////////////////////////////////
                        data = CancelOTAUpdate();
                        SendToDevice(data, "tcp", true);
                        UpdateProgress(7, 10, "Cancel OTA firmware upgrade...", "FC4_response");
                    }
                }
            }
            else if (strCustomState == "FC3_response" && sentence != null && sentence.GetField(2).CompareTo("FC3") == 0)
            {
                string response = sentence.GetField(3);
                // Field 3 of the FC3 reply: 1 sends the OTA server again and waits in FC7_response
                // at step 9, 2 finishes as up to date, and 3, NOT or any other value throws.
                if (response.CompareTo("1") == 0)
                {
                    //Command 8 ota server
                    /////////////////////////////////
                    data = SetOTAServer(strServer);
                    SendToDevice(data, "tcp", true);
                    UpdateProgress(9, 10, "Setting the OTA Server...", "FC7_response");
                }
                else if (response.CompareTo("2") == 0)
                {
                    UpdateProgress(10, 10, "Device firmware up to date", "completed");
                }
                else if (response.CompareTo("3") == 0)
                {
                    throw new GateCmdException("OTA verification error.");
                }
                else if (response.CompareTo("NOT") == 0)
                {
                    throw new GateCmdException("OTA Authorization error.");
                }
                else
                {
                    throw new GateCmdException("Starting the OTA update error: Unknown response.");
                }
            }
            else if (strCustomState == "FC4_response" && sentence != null && sentence.GetField(2).CompareTo("FC4") == 0)
            {
                // Cancellation finishes with 10 of 10 only when field 3 is OK.
                if (sentence.GetField(3).CompareTo("OK") == 0)
                {
                    UpdateProgress(10, 10, "OTA update canceled", "completed");
                }
                else
                {
                    throw new GateCmdException("OTA update cancellation error.");
                }
            }
            // Logs the frames built in this method. SendOTAData logs its own chunk frames, because
            // data stays null on those paths.
            if (data != null && data.Length > 0)
                NLog.LogManager.GetCurrentClassLogger().Info(BitConverter.ToString(data));
        }

        /// <summary>
        /// Sums all bytes modulo 256, with the wrap kept by the byte cast at each step. For
        /// example, 0xF0 and 0x20 sum to 0x110 and give 0x10. An empty array gives 0.
        /// </summary>
        public byte CalcCRC(byte[] arrData)
        {
            byte checksum = 0;
            for (int i = 0; i < arrData.Length; i++)
            {
                checksum = (byte)(checksum + arrData[i]);
            }
            return checksum;
        }

        /// <summary>
        /// Reads the whole file at the given path into memory. FileMode.Open throws if the file
        /// does not exist, and that exception passes out through DoCommand.
        /// </summary>
        private static byte[] ReadFile(string strServer)
        {
            byte[] returnArray = null;

            using (System.IO.FileStream fs = new FileStream(strServer, FileMode.Open))
            {
                using (System.IO.BinaryReader bs = new BinaryReader(fs))
                {
                    returnArray = new byte[fs.Length];
                    returnArray = bs.ReadBytes((int)fs.Length);
                }
            }
            return returnArray;
        }

        private byte[] CheckDeviceCode()
        {
            // @@P41,oooo,FC5,IECK1,IECK2<CRC><CR><LF>
            string str_data = "," + DeviceImei + ",FC5";
            // 1. Get the header string
            string str_header = "@@P" + (str_data.Length + 5).ToString() + str_data;

            // 2. Make the main part of message
            // Convert the header string to byte. Put it to byte array
            // Assume that all character of the header must be ASCIIEncoding
            byte[] data1 = new byte[str_header.Length + 1];
            System.Array.Copy(Encoding.ASCII.GetBytes(str_header), data1, str_header.Length);
            data1[data1.Length - 1] = (byte)'*';

            // 3. Make the final message
            byte[] dataSend = new byte[data1.Length + 4];
            // copy the data1 to dataSend
            System.Array.Copy(data1, dataSend, data1.Length);

            byte crc = CalcCRC(data1);
            // X2 pads to two digits, so a sum of 0x07 is sent as '0' and '7', and 0x3A as '3' and
            // 'A'.
            dataSend[dataSend.Length - 4] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(0, 1))[0];
            dataSend[dataSend.Length - 3] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(1, 1))[0];
            dataSend[dataSend.Length - 2] = 0x0D;
            dataSend[dataSend.Length - 1] = 0x0A;
            return dataSend;
        }

        private byte[] CheckFirmwareVersion(string strFileName)
        {
            string str_data = "," + DeviceImei + ",FC6," + strFileName;
            // 1. Get the header string
            string str_header = "@@C" + (str_data.Length + 5).ToString() + str_data;

            // 2. Make the main part of message
            // Convert the header string to byte. Put it to byte array
            // Assume that all character of the header must be ASCIIEncoding
            byte[] data1 = new byte[str_header.Length + 1];
            System.Array.Copy(Encoding.ASCII.GetBytes(str_header), data1, str_header.Length);
            data1[data1.Length - 1] = (byte)'*';

            // 3. Make the final message
            byte[] dataSend = new byte[data1.Length + 4];
            // copy the data1 to dataSend
            System.Array.Copy(data1, dataSend, data1.Length);

            byte crc = CalcCRC(data1);
            dataSend[dataSend.Length - 4] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(0, 1))[0];
            dataSend[dataSend.Length - 3] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(1, 1))[0];
            dataSend[dataSend.Length - 2] = 0x0D;
            dataSend[dataSend.Length - 1] = 0x0A;
            return dataSend;
        }

        private byte[] SetOTAServer(string strServer)
        {
            string str_data = "," + DeviceImei + "," + "FC7," + strServer;
            // 1. Get the header string
            string str_header = "@@N" + (str_data.Length + 5).ToString() + str_data;

            // 2. Make the main part of message
            // Convert the header string to byte. Put it to byte array
            // Assume that all character of the header must be ASCIIEncoding
            byte[] data1 = new byte[str_header.Length + 1];
            System.Array.Copy(Encoding.ASCII.GetBytes(str_header), data1, str_header.Length);
            data1[data1.Length - 1] = (byte)'*';

            // 3. Make the final message
            byte[] dataSend = new byte[data1.Length + 4];
            // copy the data1 to dataSend
            System.Array.Copy(data1, dataSend, data1.Length);

            byte crc = CalcCRC(data1);
            dataSend[dataSend.Length - 4] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(0, 1))[0];
            dataSend[dataSend.Length - 3] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(1, 1))[0];
            dataSend[dataSend.Length - 2] = 0x0D;
            dataSend[dataSend.Length - 1] = 0x0A;
            return dataSend;
        }


        private byte[] AuthorizingOTAUpdate()
        {
            string str_data = "," + DeviceImei + ",FC0,AUTH";
            // 1. Get the header string
            string str_header = "@@S" + (str_data.Length + 5).ToString() + str_data;

            // 2. Make the main part of message
            // Convert the header string to byte. Put it to byte array
            // Assume that all character of the header must be ASCIIEncoding
            byte[] data1 = new byte[str_header.Length + 1];
            System.Array.Copy(Encoding.ASCII.GetBytes(str_header), data1, str_header.Length);
            data1[data1.Length - 1] = (byte)'*';

            // 3. Make the final message
            byte[] dataSend = new byte[data1.Length + 4];
            // copy the data1 to dataSend
            System.Array.Copy(data1, dataSend, data1.Length);

            byte crc = CalcCRC(data1);
            dataSend[dataSend.Length - 4] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(0, 1))[0];
            dataSend[dataSend.Length - 3] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(1, 1))[0];
            dataSend[dataSend.Length - 2] = 0x0D;
            dataSend[dataSend.Length - 1] = 0x0A;
            return dataSend;
        }

        /// <summary>
        /// Sends one FC1 chunk starting at iDataOffset and returns 1, or returns 2 without sending
        /// when the offset is at or past the end of the file. The chunk is the smaller of the
        /// remaining bytes and iMaxDataPacketSize.
        /// </summary>
        private int SendOTAData(string strServer, int iDataOffset)
        {
            int returnCode = 0;

            if (fileData == null)
            {
                //file length
                fileData = ReadFile(strServer);
            }

            if (fileData.Length > iDataOffset)
            {
                int iDataLength = ((fileData.Length - iDataOffset) < iMaxDataPacketSize) ? (fileData.Length - iDataOffset) : iMaxDataPacketSize;
                string str_data = "," + DeviceImei + ",FC1,";
                // The length field counts str_data, the 6 binary bytes of offset and length, the
                // chunk and the 5 trailing bytes. With a 15-character IMEI (str_data is 21
                // characters) and a 1408-byte chunk it is 21 + 6 + 1408 + 5 = 1440.
                string str_header = "@@P" + (str_data.Length + 6 + iDataLength + 5).ToString() + str_data;

                // Frame layout is the ASCII header, a 4-byte offset, a 2-byte length, the chunk
                // bytes and then '*'.
                byte[] data1 = new byte[str_header.Length + iDataLength + 6 + 1];

                System.Array.Copy(Encoding.ASCII.GetBytes(str_header), data1, str_header.Length);

                //Index
                byte[] data = BitConverter.GetBytes(iDataOffset);
                // BitConverter uses host byte order, so reversing gives big-endian bytes on a
                // little-endian host.
                Array.Reverse(data);
                Array.Copy(data, 0, data1, str_header.Length, 4);

                //DataLength
                data = BitConverter.GetBytes((short)iDataLength);
                // The length fits in a short because iMaxDataPacketSize is at most short.MaxValue
                // once the FC0 check has passed.
                Array.Reverse(data);
                Array.Copy(data, 0, data1, str_header.Length + 4, 2);

                //Data  
                Array.Copy(fileData, iDataOffset, data1, str_header.Length + 6, iDataLength);
                data1[data1.Length - 1] = (byte)'*';

                byte[] dataSend = new byte[data1.Length + 4];
                System.Array.Copy(data1, dataSend, data1.Length);
                // Unlike the short frames, this checksum also runs over the binary offset, the
                // length and the firmware bytes.
                byte crc = CalcCRC(data1);
                dataSend[dataSend.Length - 4] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(0, 1))[0];
                dataSend[dataSend.Length - 3] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(1, 1))[0];
                dataSend[dataSend.Length - 2] = 0x0D;
                dataSend[dataSend.Length - 1] = 0x0A;

                SendToDevice(dataSend, "tcp", true);

                returnCode = 1;

                // Logs the frame before its checksum and CR LF are added.
                NLog.LogManager.GetCurrentClassLogger().Info(BitConverter.ToString(data1));
            }
            else
            {
                returnCode = 2;
            }
            return returnCode;
        }

        /// <summary>
        /// Builds the FC2 request: the header, then a 4-byte index and a 4-byte length in reversed
        /// host order, then '*'. The +19 is the 6 characters around the IMEI (the leading comma and
        /// ",FC2,"), the 8 binary bytes and the 5 trailing bytes, so a 15-character IMEI gives 34.
        /// </summary>
        private byte[] OTADataChecksum(int index, int dataLength)
        {
            string str_header = "@@H" + (DeviceImei.Length + 19).ToString() + "," + DeviceImei + ",FC2,";

            // Nine bytes follow the header: two 4-byte integers and '*'. The index therefore
            // starts 9 bytes from the end and the length 5 bytes from the end.
            byte[] data1 = new byte[str_header.Length + 9];
            System.Array.Copy(Encoding.ASCII.GetBytes(str_header), data1, str_header.Length);

            byte[] data = BitConverter.GetBytes(index);
            Array.Reverse(data);
            Array.Copy(data, 0, data1, data1.Length - 9, 4);

            data = BitConverter.GetBytes(dataLength);
            Array.Reverse(data);
            Array.Copy(data, 0, data1, data1.Length - 5, 4);
            data1[data1.Length - 1] = (byte)'*';

            byte[] dataSend = new byte[data1.Length + 4];
            System.Array.Copy(data1, dataSend, data1.Length);
            byte crc = CalcCRC(data1);
            dataSend[dataSend.Length - 4] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(0, 1))[0];
            dataSend[dataSend.Length - 3] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(1, 1))[0];
            dataSend[dataSend.Length - 2] = 0x0D;
            dataSend[dataSend.Length - 1] = 0x0A;

            return dataSend;
        }

        private byte[] StartOTAUpdate()
        {
            string str_data = "," + DeviceImei + ",FC3";
            // 1. Get the header string
            string str_header = "@@V" + (str_data.Length + 5).ToString() + str_data;

            // 2. Make the main part of message   
            // Convert the header string to byte. Put it to byte array
            // Assume that all character of the header must be ASCIIEncoding
            byte[] data1 = new byte[str_header.Length + 1];
            System.Array.Copy(Encoding.ASCII.GetBytes(str_header), data1, str_header.Length);
            data1[data1.Length - 1] = (byte)'*';

            // 3. Make the final message
            byte[] dataSend = new byte[data1.Length + 4];
            // copy the data1 to dataSend
            System.Array.Copy(data1, dataSend, data1.Length);

            byte crc = CalcCRC(data1);
            dataSend[dataSend.Length - 4] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(0, 1))[0];
            dataSend[dataSend.Length - 3] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(1, 1))[0];
            dataSend[dataSend.Length - 2] = 0x0D;
            dataSend[dataSend.Length - 1] = 0x0A;
            return dataSend;
        }

        private byte[] CancelOTAUpdate()
        {
            string str_data = "," + DeviceImei + ",FC4";
            // 1. Get the header string
            string str_header = "@@V" + (str_data.Length + 5).ToString() + str_data;

            // 2. Make the main part of message   
            // Convert the header string to byte. Put it to byte array
            // Assume that all character of the header must be ASCIIEncoding
            byte[] data1 = new byte[str_header.Length + 1];
            System.Array.Copy(Encoding.ASCII.GetBytes(str_header), data1, str_header.Length);
            data1[data1.Length - 1] = (byte)'*';

            // 3. Make the final message
            byte[] dataSend = new byte[data1.Length + 4];
            // copy the data1 to dataSend
            System.Array.Copy(data1, dataSend, data1.Length);

            byte crc = CalcCRC(data1);
            dataSend[dataSend.Length - 4] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(0, 1))[0];
            dataSend[dataSend.Length - 3] = Encoding.ASCII.GetBytes(crc.ToString("X2").Substring(1, 1))[0];
            dataSend[dataSend.Length - 2] = 0x0D;
            dataSend[dataSend.Length - 1] = 0x0A;

            return dataSend;
        }
    }
}
