/*
 * Defines AplicomEvents, which fixes each event name to an explicit numeric code, and
 * AplicomMessageValidity, which lists four outcome states for a message.
 */
namespace WelmeRel.Aplicom
{
    /// <summary>
    /// No member has value 0, so default(AplicomEvents), or an unlisted number cast to this type,
    /// holds a value with no name; Enum.IsDefined tells these apart.
    /// </summary>
    public enum AplicomEvents
    {
        INPUT_CHANGED = 0x02,
        OUTPUT_CHANGED = 0x03,
        GPS_STATUS_CHANGED = 0x05,
        IGN_ON = 0x07,
        IGN_OFF = 0x08,
        NET_CHANGED = 0x09,
        IBUTTON = 0x0b,
        POWER_SUPPLY_CHANGED = 0x10,
        TEMP_OK = 0x11,
        TEMP_HIGH = 0x12,
        TEMP_LOW = 0x13,
        BATTERY_LOW = 0x14,
        BATTERY_OK = 0x15,
        TACHO_EVENT = 0x17,
        AD_SAMPLING = 0x1e,
        FUEL_SAMPLING = 0x1f,

        SOFTWARE_START = 0x65,
        SOFTWARE_STOP = 0x66,
        START_MOVING = 0x68,
        STOP_MOVING = 0x69,
        DIRECTION_CHANGED = 0x6a,
        GEOFENCE = 0x6b,
        ALARM_ACTIVE = 0x6d,
        SCHEDULED_EVENT = 0x6e,
        SPEED_LIMIT = 0x6f,
        DISTANCE_TRAVELED = 0x70,
        AD_THRESHOLD = 0x71,
        FMS_OVERSPEED = 0x72,
        FMS_OVERTEMP = 0x73,
        FMS_OVERREVOLUTIONS = 0x74,
        FMS_HARSH_BRAKING = 0x75,
        FMS_CRUISE_CONTROL = 0x76,
        DATA_EVENT = 0x77,
        COMM_FAIL = 0x78,
        FLAG_CHANGED = 0x79,
        DLKP_EMERGENCY_PRESS = 0x7a,
        DLKP_STATE_CHANGED = 0x7b,
        GPS_HARSH_BRAKING = 0x7c,
        GPS_RAPID_ACCELERATION = 0x7d,

        COMM_SESSION_CLOSED = 0x81,
        PCNT_DATA = 0x82,
        PCNT_LIMIT = 0x83,
        PCNT_STATE = 0x84,

        HISTOGRAM_EVENT = 0x8e,
        GARMIN_EVENT = 0xa0
    }

    /// <summary>
    /// The values are implicit, 0 to 3 in declared order, so OK is the default value, and inserting
    /// a member shifts the numbers of those after it.
    /// </summary>
    public enum AplicomMessageValidity
    {
        OK,
        NotEnoughData,
        CorruptData,
        UnknownProtocol
    }
}
