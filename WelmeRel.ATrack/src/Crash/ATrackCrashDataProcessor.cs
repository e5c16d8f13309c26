/*
 * Stores crash sensor data that arrives as ASCII report fields in eight consecutive packets. The
 * first packet creates a crash record keyed by crash time and the connection's gate user, with a
 * position and an incomplete status. Each later packet reloads that record, checks that it is next
 * in sequence and appends its samples. The record is marked complete after packet 8.
 */
using WelmeRel.Crash;
using System;

using Privitix.DAO;

using WelmeRel.Online.Net;


namespace WelmeRel.ATrack.Crash
{
    public class ATrackCrashDataProcessor
    {
        #region Constructors

        public ATrackCrashDataProcessor()
        {
        }

        #endregion    
        public void Process(string[] arrAsciiData, NmeaConnection conn)
        {
            if (arrAsciiData == null)
            {
                throw new ArgumentNullException("Crash package is null.");
            }
            if (conn == null)
            {
                throw new ArgumentNullException("Connection is null.");
            }

            // Save data
            CrashWriter crashWriter = new CrashWriter();
            // Field 22 is a zero-based packet index, so 0 becomes packet 1 and 7 becomes packet 8.
            // Field 6 gives the timestamp that ties the packets together.
            int iRecPacketCount = int.Parse(arrAsciiData[22]) + 1;
            DateTime crashTime = ATrackParser.ParseATrackDateTime(arrAsciiData[6]);
            if (iRecPacketCount == 1)
            {
                // New package
                crashWriter.Timestamp = crashTime;
                crashWriter.UserID = conn.GateUser.ID;
                crashWriter.StartMilis = -500;
                crashWriter.EndMilis = 500;
                // Coordinates arrive in millionths of a degree, so 121500000 becomes 121.5.
                crashWriter.Longitude = double.Parse(arrAsciiData[8]) * 0.000001;
                crashWriter.Latitude = double.Parse(arrAsciiData[9]) * 0.000001;
                crashWriter.TotalPackets = 8;
                crashWriter.LastPacket = 1;
                crashWriter.Status = CrashStatus.Incomplete;
                this.m_parseAndAppendData(crashWriter, arrAsciiData[23]);
                crashWriter.Update();
            }
            else if (iRecPacketCount > 1 && iRecPacketCount <= 8)
            {
                // Confirm sequence and append new data
                crashWriter.LoadByTimestampAndUserID(crashTime, conn.GateUser.ID);

                // Check sequence index
                if ((++crashWriter.LastPacket) != iRecPacketCount)
                {
                    // Reached when the incremented last packet does not match. If packet 3 was
                    // stored only packet 4 passes, and a gap or repeat throws before anything is
                    // saved.
                    throw new IndexOutOfRangeException("Wrong package index.");
                }

                // Parse crash data and append
                this.m_parseAndAppendData(crashWriter, arrAsciiData[23]);

                // Update status
                crashWriter.Status = (crashWriter.LastPacket == 8) ? CrashStatus.Complete : CrashStatus.Incomplete;

                // Save output
                crashWriter.Update();
            }
            else
            {
                // Wrong package index
                throw new IndexOutOfRangeException("Wrong package index.");
            }
        }

        private void m_parseAndAppendData(CrashWriter writer, string strData)
        {
            if (strData == null)
            {
                throw new ArgumentNullException(strData);
            }

            // strData must hold at least 600 hex characters: 50 samples of 12 characters, each
            // three signed 16-bit hex values scaled by 1/1000. FC18 gives -1.0 and 03E8 gives 1.0.
            // Item numbers continue the running count, giving 400 items after eight packets.
            for (int i = 0; i < 600; i += 12)
            {
                string strSingleData = strData.Substring(i, 12);
                writer.Items.Add(new CrashDataItem(writer.Items.Count + 1,
                    Convert.ToInt16(strSingleData.Substring(0, 4), 16) / 1000.0,
                    Convert.ToInt16(strSingleData.Substring(4, 4), 16) / 1000.0,
                    Convert.ToInt16(strSingleData.Substring(8, 4), 16) / 1000.0));
            }
        }
    }
}
