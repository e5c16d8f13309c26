namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Descriptions of the LanmeRa message fields, shown with the field names.
    /// </summary>
    public static class LanmeRaFields
    {
        /// <summary>
        /// These are description texts only. The parsers shown add their statuses under their own
        /// keys, such as "Low Battery" and "BatteryVoltage", not under these constants, so changing
        /// a text here does not rename a status.
        /// </summary>
        public const string AntennaStateDesc = "GPS antenna state";
        public const string AntennaTypeDesc = "GPS antenna type";
        public const string BatteryVoltageDesc = "Battery voltage";
        public const string CellIDDesc = "Cell ID";
        public const string ChargingDesc = "Battery charging";
        public const string ExternalPowerDesc = "External power supply connected";
        public const string GeofenceAlertDesc = "Geofence alert type";
        public const string GeofenceIdDesc = "Geofence ID";
        public const string HardwareVersionDesc = "Hardware version";
        public const string IgnitionDesc = "Ignition";
        public const string LEDOnDesc = "LED on";
        public const string ProtocolVersionDesc = "Protocol version";
        public const string GSMSignalStrengthDesc = "GSM signal strength";
        public const string SoftwareVersionDesc = "Software version";
        public const string TemperatureDesc = "Temperature";
    }
}
