/*
 * Disconnects devices named by a command. DoProcessSentence reads name/value sentences into
 * selector fields. Commit then turns the first selector that is set into device IDs and disposes
 * every incoming connection the service application holds for each of those devices. A device can
 * be picked directly, by one ID or a list, or looked up through DeviceReader by tags, application,
 * owner users, one role or several roles. Sentences only store values; nothing is disconnected
 * until Commit runs, and Commit calls base.Commit whether or not any selector was set.
 */
using System;
using Privitix.Nmea;
using NLog;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.Functional.Linq;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Command
{
    /// <summary>
    /// $PGGA,_DisconnectDevice,DeviceID=123<CR/><LF>
    /// </summary>
    [Loadable(Description = "Disconnects device.", Installable = true)]
    public class DisconnectDeviceCmdExe : SystemCmd
    {
        NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Scalar selectors treat 0 or less as not given, and list selectors treat null as not
        /// given; a later sentence with the same name overwrites the earlier value.
        /// </summary>
        int m_iDeviceID = 0;
        int m_iApplicationID = 0;
        List<int> m_iArrTagID = null;
        List<int> m_iArrUserID = null;
        int m_iRoleID = 0;
        List<int> m_iArrRoleID = null;
        List<int> m_iArrDeviceID = null;

        #region Overriden Methods

        public override void Begin()
        {
        }

        /// <summary>
        /// This is a lazy iterator, so even the empty-string check only fires once it is
        /// enumerated. Callers wrap it in new List&lt;int&gt;, which enumerates at once, so any
        /// error surfaces during sentence processing. For example, "3,7,9" yields 3, 7 and 9, while
        /// "3,,9" throws on the empty middle item.
        /// </summary>
        static IEnumerable<int> m_parseIntArray(string strArr)
        {
            if(string.IsNullOrEmpty(strArr))
                throw new ArgumentException("Empty argument for integer array");
            string [] astr = strArr.Split(new char[] {','});
            foreach(string i in astr)
            {
                int o = 0;
                if(int.TryParse(i, out o))
                    yield return o;
                else
                    throw new ArgumentException(string.Format("Bad integer array item = '{0}'", i));
            }
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                var frval = new FRVAL(sentence);
                if (frval.IsName("DeviceID"))
                    m_iDeviceID = Parser.ParseNmeaInt(frval.Value);
                else if (frval.IsName("TagIDs"))
                    m_iArrTagID = new List<int>(m_parseIntArray(frval.Value));
                else if (frval.IsName("ApplicationID"))
                    m_iApplicationID = Parser.ParseNmeaInt(frval.Value);
                else if (frval.IsName("UserIDs"))
                    m_iArrUserID = new List<int>(m_parseIntArray(frval.Value));
                else if (frval.IsName("RoleID"))
                    m_iRoleID = Parser.ParseNmeaInt(frval.Value);
                else if (frval.IsName("RoleIDs"))
                    m_iArrRoleID = new List<int>(m_parseIntArray(frval.Value));
                else if (frval.IsName("DeviceIDs"))
                    m_iArrDeviceID = new List<int>(m_parseIntArray(frval.Value));
            }
        }
        public override void Rollback()
        {
        }

        /// <summary>
        /// Branches are checked in a fixed order and only the first one that is set runs: given
        /// DeviceID=5 and DeviceIDs=6,7, only device 5 is disconnected.
        /// </summary>
        public override void Commit()
        {
            if(m_iDeviceID > 0)
            {
                m_DisconnectDevice(m_iDeviceID);
            }
            else if (m_iArrTagID != null)
            {
                WelmeRel.Online.Directory.DeviceReader reader = new WelmeRel.Online.Directory.DeviceReader();

                // ToList reads the whole reader result before the first device is disconnected.
                foreach (WelmeRel.Online.Directory.DeviceBag bag in reader.GetByTags(m_iArrTagID).ToList())
                    m_DisconnectDevice(bag.ID);
            }
            else if (m_iApplicationID > 0)
            {
                WelmeRel.Online.Directory.DeviceReader reader = new WelmeRel.Online.Directory.DeviceReader();

                foreach (WelmeRel.Online.Directory.DeviceBag bag in reader.GetByApplication(m_iApplicationID).ToList())
                    m_DisconnectDevice(bag.ID);
            }
            else if (m_iArrUserID != null)
            {
                WelmeRel.Online.Directory.DeviceReader reader = new WelmeRel.Online.Directory.DeviceReader();

                foreach (WelmeRel.Online.Directory.DeviceBag bag in reader.GetByOwnerIDs(m_iArrUserID).ToList())
                    m_DisconnectDevice(bag.ID);
            }
            else if (m_iRoleID > 0)
            {
                WelmeRel.Online.Directory.DeviceReader reader = new WelmeRel.Online.Directory.DeviceReader();

                foreach (WelmeRel.Online.Directory.DeviceBag bag in reader.GetByRoleID(m_iRoleID).ToList())
                    m_DisconnectDevice(bag.ID);
            }
            else if (m_iArrRoleID != null)
            {
                WelmeRel.Online.Directory.DeviceReader reader = new WelmeRel.Online.Directory.DeviceReader();
                // Each role is queried separately, so a device that holds two of the listed roles
                // is processed twice.
                foreach(int iRoleID in m_iArrRoleID)
                {
                    foreach (WelmeRel.Online.Directory.DeviceBag bag in reader.GetByRoleID(iRoleID).ToList())
                        m_DisconnectDevice(bag.ID);
                }
            }
            else if (m_iArrDeviceID != null)
            {
                foreach (int iDeviceID in m_iArrDeviceID)
                    m_DisconnectDevice(iDeviceID);
            }
            else
            {
                // With no usable selector, only an error is logged; base.Commit below still runs.
                m_nlog.Error("Commit failed. No valid arguments");
            }

            base.Commit();
        }

        /// <summary>
        /// Loads the device record by ID, asks the service application singleton for that device's
        /// incoming connections and disposes each one; an empty array means nothing happens.
        /// </summary>
        void m_DisconnectDevice(int iDeviceID)
        {
            WelmeRel.Online.Directory.Device device = new WelmeRel.Online.Directory.Device();
            device.LoadByID(iDeviceID);
            NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
            NmeaConnection [] conns = app.GetIncomingConnections(device);

            foreach(NmeaConnection conn in conns)
                conn.Dispose();
        }

        public override string Name
        {
            get { return "_DisconnectDevice"; }
        }
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }


        #endregion
    }
}
