/*
 * Declares the device-specific message fields whose names match the status keys that
 * CalAmpLMU.Parse fills with AddStatus. The fields cover satellite count, RSSI and HDOP, ignition
 * and seven inputs, sixteen accumulator slots, antenna error, and event index and code. Each field
 * uses the value type that Parse boxes: double for numbers and bool for flags. Every field is
 * added with the flag true, in the order shown, and the base method runs last. Renaming a field
 * here without renaming the matching AddStatus key in CalAmpLMU leaves that status value with no
 * declared field.
 */
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;

using Privitix;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Reflection;

namespace WelmeRel.CalAmp.Base
{
    public abstract class CalAmpDeviceDefinitionGenericBase : CalAmpDeviceDefinition
    {
        protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, System.Collections.Generic.List<DeviceFieldProperty> retListEntries)
        {
            // Parse casts the raw satellite byte to double, which matches the typeof(double)
            // declared here.
            MessageField field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Parse reads RSSI as a signed 16-bit value, so a negative reading such as -70 arrives
            // as -70.0.
            field = new MessageField("RSSI", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // HDOP arrives already scaled by 0.1, so a raw byte of 12 becomes 1.2.
            field = new MessageField("HDOP", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Ignition comes from bit 0x01 of the input byte in Parse. It is also one of the two
            // fields that CalAmpDeviceDefinition maps onto the default namespace.
            field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Input1 to Input7 take bits 0x02 through 0x80 of the same byte. An input byte of 0x05
            // yields Ignition true, Input1 false, Input2 true and the rest false.
            field = new MessageField("Input1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input3", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input4", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input5", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input6", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Input7", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Accum0 to Accum15 give sixteen slots. Parse names accumulators Accum0 upward for as
            // many as the report's count byte gives. Each is an unsigned 32-bit value widened to
            // double, so values up to 4294967295 stay exact.
            field = new MessageField("Accum0", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum1", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum2", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum3", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum4", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum5", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum6", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum7", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum8", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum9", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum10", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum11", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum12", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum13", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum14", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("Accum15", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // GPSAntennaError is bit 0x02 of the status byte that Parse reads right after the
            // input byte.
            field = new MessageField("GPSAntennaError", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // EventIndex and EventCode are single unsigned bytes in the report, stored as doubles
            // in the range 0 to 255.
            field = new MessageField("EventIndex", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("EventCode", "", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            // Calling the base last puts these entries ahead of anything a base class adds;
            // CalAmpDeviceDefinition adds none.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
