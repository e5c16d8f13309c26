/*
 * Reads the tracker's logged data over TCP as a chain of ReadLoggedData request frames. Execute
 * sends the opening request, and PendingCommit answers each ReadLoggedData reply with a follow-up
 * request until a reply reports no waypoints left. Progress is measured against the largest
 * remaining count seen so far, which travels between replies as strCustomState.
 */
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Jalneria.Command
{
    [Loadable(Installable=true, Description="Reads log from Jalneria tracker.")]
    public class JalneriaReadLogCmdExe : ConfigCmd
    {
        protected override void Execute()
        {            
            JalneriaTcpBuilder builder = new JalneriaTcpBuilder();
            builder.SetID(OutgoingDevice.IMEI);
            builder.SetCommand((ushort)JalneriaCommand.ReadLoggedData);
            // Four data bytes follow the command here: 0, a random byte, 0, 0. The follow-up in
            // PendingCommit differs by putting the device's random byte first and ending with 1.
            builder.AddData(0);
            System.Random rnd = new System.Random();
            builder.AddData((byte)rnd.Next(0, 255));
            builder.AddData(0);
            builder.AddData(0);
            // Reports step 1 of 2 and seeds the waypoint maximum with "0", which PendingCommit
            // parses back from strCustomState.
            UpdateProgress(1, 2, "Read logged data...", "0" );
            m_nlog.Info("To device: {0}", builder);
            SendToDevice(builder.ToByteArray(), "tcp", true);
        }

        static private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns false for any sentence that is not a ReadLoggedData reply. Otherwise it sends
        /// the next request and returns true only when the reply's WayPoints is 0, so even the
        /// final reply gets an answer. For example, state "0" with 50 waypoints left gives progress
        /// 0 of 50 and state "50", and a later reply with 20 left gives 30 of 50.
        /// </summary>
        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            bool bResult = false;
            JalneriaTcpSentence sentence = oDeviceData as JalneriaTcpSentence;
            if (JalneriaTcpReadLoggedData.IsReadLoggedData(sentence) == true)
            {
                int iMaxWaypoints = 0;
                // An unparsable state leaves the maximum at 0, so the first reply's count becomes
                // the maximum.
                int.TryParse(strCustomState, out iMaxWaypoints);
                JalneriaTcpReadLoggedData reply = new JalneriaTcpReadLoggedData(sentence);
                JalneriaTcpBuilder builder = new JalneriaTcpBuilder();
                builder.SetID(OutgoingDevice.IMEI);
                builder.SetCommand((ushort)JalneriaCommand.ReadLoggedData);
                builder.AddData(reply.DeviceRandom);
                System.Random rnd = new System.Random();
                builder.AddData((byte)rnd.Next(0, 255));
                builder.AddData(0);
                builder.AddData(1);
                int iLeftPackages = reply.WayPoints;                
                // The maximum only grows, so a reply with more waypoints than before resets the
                // scale instead of producing a negative step.
                if (iLeftPackages > iMaxWaypoints)
                    iMaxWaypoints = iLeftPackages;
                UpdateProgress(iMaxWaypoints - iLeftPackages, iMaxWaypoints, string.Format("Data left {0}", iLeftPackages), iMaxWaypoints.ToString());
                m_nlog.Info("To device: {0}", builder);
                SendToDevice(builder.ToByteArray(), "tcp", true);
                bResult = (iLeftPackages == 0);
            }
            return bResult;
        }

        #region Gate properties

        public override string Namespace
        {
            get
            {
                return "Jalneria";
            }
        }

        public override bool RequiresAck
        {
            get
            {
                return true;
            }
        }

        public override string Name
        {
            get
            {
                return "_ReadLog";
            }
        }
        #endregion
    }
}
