/*
 * Defines the numeric codes for Jalneria command frames and the protocol variants that a device
 * definition can select. Every JalneriaCommand value is at most 0x9999, so each one fits the
 * ushort cast used when a frame's command is set.
 */
using System;


namespace WelmeRel.Jalneria
{
    /// <summary>
    /// Two-byte command codes used in Jalneria frames; JalneriaReadLogCmdExe casts them to ushort.
    /// </summary>
    public enum JalneriaCommand: int
    {
        LoginConfirmation = 0x4000,
        Login = 0x5000,
        TrackOnDemand = 0x4101,
        TrackByInterval = 0x4102,
        Authorization = 0x4103,
        Reserved = 0x4104,
        Overspeed = 0x4105,
        MovementAlarm = 0x4106,
        GeofenceOut = 0x4107,
        GeofenceIn = 0x4207,
        ExtendedSettings = 0x4108,
        Initialization = 0x4110,
        SleepMode = 0x4113,
        OutputControl10 = 0x4114,
        OutputControl20 = 0x5114,
        OutputControlUnlimited = 0x4115,
        TriggeredAlarms = 0x4116,
        PowerDown = 0x4126,
        ListenWiretapping = 0x4130,
        LogByInterval = 0x4131,
        TimeZone   = 0x4132,
        VeerReport = 0x4136,
        RebootGPS = 0x4902,
        Heartbeat = 0x5199,
        Format = 0x5503,

        GetSNandIMEI = 0x9001,
        ReadInterval = 0x9002,
        ReadAuthorization = 0x9003,
        ReadLoggedData = 0x9016,

        PositionReport = 0x9955,
        Alarms = 0x9999,
    }

    /// <summary>
    /// Framing variant a device definition reports through ProtocolVersion; VT900 returns Legacy.
    /// </summary>
    public enum JalneriaProtocolVersion
    {
        Legacy          = 0x01,
        GenerationTwo   = 0x02,
        Binary          = 0x03
    }
}
