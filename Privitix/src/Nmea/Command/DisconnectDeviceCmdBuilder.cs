using System;

namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Builds the "_DisconnectDevice" command: the server drops the connections of the devices
    /// picked by one FRVAL selector, named after the enum member ("DeviceID", "ApplicationID",
    /// "RoleID" with one id; "TagIDs", "UserIDs", "RoleIDs", "DeviceIDs" with a comma separated
    /// list).
    /// </summary>
    public class DisconnectDeviceCmdBuilder : FRCMD
    {
        /// <summary>
        /// Selectors that take one id.
        /// </summary>
        public enum DisconnectType
        {
            /// <summary>
            /// All devices of the application.
            /// </summary>
            ApplicationID,
            /// <summary>
            /// All devices of the role.
            /// </summary>
            RoleID
        }

        /// <summary>
        /// Selectors that take a list of ids.
        /// </summary>
        public enum DisconnectTypeIntArr
        {
            /// <summary>
            /// Devices with any of the tags.
            /// </summary>
            TagIDs,
            /// <summary>
            /// Devices owned by the users.
            /// </summary>
            UserIDs,
            /// <summary>
            /// Devices of the roles.
            /// </summary>
            RoleIDs,
            /// <summary>
            /// The devices themselves.
            /// </summary>
            DeviceIDs
        }

        /// <summary>
        /// Disconnects one device.
        /// </summary>
        public DisconnectDeviceCmdBuilder(int iDeviceID) : base(null, "_DisconnectDevice")
        {
            AddSentence(new FRVAL("DeviceID", iDeviceID));
        }

        /// <summary>
        /// Disconnects the devices with any of the tags.
        /// </summary>
        public DisconnectDeviceCmdBuilder(int[] arrTagIDs) : this(arrTagIDs, DisconnectTypeIntArr.TagIDs)
        {
        }

        public DisconnectDeviceCmdBuilder(int iID, DisconnectType type) : base(null, "_DisconnectDevice")
        {
            AddSentence(new FRVAL(type.ToString(), iID));
        }

        /// <summary>
        /// An empty (or null) list adds no selector, so the server disconnects nothing.
        /// </summary>
        public DisconnectDeviceCmdBuilder(int[] arrIDs, DisconnectTypeIntArr type) : base(null, "_DisconnectDevice")
        {
            if (arrIDs != null && arrIDs.Length > 0)
            {
                AddSentence(new FRVAL(type.ToString(), string.Join(",", Array.ConvertAll(arrIDs, i => i.ToString(System.Globalization.CultureInfo.InvariantCulture)))));
            }
        }
    }
}
