/*
 * Each field gets its own single bit, from 0x01 to 0x20000, so fields combine into one mask:
 * Timestamp | GpsPosition gives 0x0C, and (mask & 0x08) != 0 tests for GpsPosition.
 */
namespace WelmeRel.Aplicom
{
    public enum FieldID
    {
        UnitIDHigh = 0x01,
        FieldSelectorBits = 0x02,
        Timestamp = 0x04,
        GpsPosition = 0x08,
        GpsDirection = 0x10,
        AnalogSignals = 0x20,
        DigitalSignals = 0x40,

        Trip1 = 0x80,
        Trip2 = 0x100,

        IButtonID = 0x200,

        DLKP = 0x400,

        Altitude = 0x800,

        AdditionalBytes = 0x1000,

        SnapShotCount = 0x2000, //For logged messages

        FlagBits = 0x4000,

        Power = 0x8000,

        PulseCounter1 = 0x10000,

        PulseCounter2 = 0x20000
    }
}
