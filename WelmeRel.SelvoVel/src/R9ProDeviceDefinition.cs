/*
 * Describes the EvleTec R9 Pro model to the SelvoVel device framework: a fixed GUID and display
 * name, the message fields its data carries, and the transports allowed for each command it
 * supports. The protected overrides build on the base definition. InstallMessageFields appends to
 * the base field list rather than replacing it. RegisterCommad answers each gate command with
 * either a command property or no value. Apart from one temperature field and the identity values,
 * the fields and commands match the EvleTec R9 definition.
 */
using System;
using System.Collections.Generic;


using Privitix.Message;
using Privitix;

using Privitix.Serialization;
using Privitix.Reflection;

using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;



using NLog;


namespace WelmeRel.SelvoVel
{
    /// <summary>
    /// The definition class for the EvleTec R9 Pro device.
    /// </summary>
    [Serialize]
    [Loadable(Description = "EvleTec R9 Pro", Installable = true)]
    public class R9ProDeviceDefinition : SelvoVelDeviceDefinition
    {
        /// <summary>
        /// Each read builds a new Guid from the same literal, so every read compares equal. The
        /// value differs from the one the EvleTec R9 definition returns.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                return new Guid("{43B210A3-8706-41cf-A0FD-FD6BEEBED0DE}");
            }
        }

        /// <summary>
        /// Name is serialized while Description below is not, though both return the same text.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get
            {
                return "EvleTec R9 Pro";
            }
        }

        /// <summary>
        /// Returns the same text as the Description given in the class's Loadable attribute.
        /// </summary>
        override public string Description
        {
            get
            {
                return "EvleTec R9 Pro";
            }
        }



        /// <summary>
        /// Adds this model's fields after the base fields, so the list holds the shared SelvoVel
        /// fields first and these after them.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<WelmeRel.Online.Directory.DeviceFieldProperty> listEntries)
        {
            base.InstallMessageFields(deviceNamespace, listEntries);

            // One variable is reused for every field. Each MessageField is wrapped and added to
            // the list before the variable is reassigned, so the reuse loses nothing.
            MessageField field;

            // Each entry pairs the field (name, description text, namespace, value type, unit)
            // with a flag. The flag is true for every field added here except OdometerTick,
            // GpsDistance and IButton.
            field = new MessageField("ExternalAlarmActivated", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PanicSwitchEnabled", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("AlarmOutputActivated", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("ExternalPowerFailure", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GpsFailure", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("PowerOutOfBounds", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GeoFencingEnabled", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("LeftGeoFence", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));


            field = new MessageField("Control1OutActive", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Control2OutActive", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));

            // Only the first three control inputs, SleepMode and Online carry description text.
            // The other fields pass an empty string.
            field = new MessageField("Control1InActive", "PARK input ENABLED", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Control2InActive", "Auxiliary input 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Control3InActive", "Auxiliary input 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Control4InActive", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AuxInput1", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("AuxInput2", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            // SpeedLimit is declared as a boolean with the BOOLEAN unit, not as a numeric speed.
            field = new MessageField("SpeedLimit", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("SleepMode", "Sleep mode", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Online", "Tracker online", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listEntries.Add(new DeviceFieldProperty(field, true));



            // AnalogValue is the first non-boolean field: a double in volts.
            field = new MessageField("AnalogValue", "", deviceNamespace, typeof(double), Unit.VOLT);
            listEntries.Add(new DeviceFieldProperty(field, true));

            // OdometerTick, GpsDistance and IButton are the only entries created with the flag set
            // to false.
            field = new MessageField("OdometerTick", "", deviceNamespace, typeof(double), Unit.NONE);
            listEntries.Add(new DeviceFieldProperty(field, false));

            field = new MessageField("GpsDistance", "", deviceNamespace, typeof(double), Unit.METER);
            listEntries.Add(new DeviceFieldProperty(field, false));

            // IButton is the only field here whose value type is string.
            field = new MessageField("IButton", "", deviceNamespace, typeof(string), Unit.NONE);
            listEntries.Add(new DeviceFieldProperty(field, false));


            // This temperature field is the one field this model has that the EvleTec R9 definition
            // does not add.
            field = new MessageField("DS18S20_Temp", "", deviceNamespace, typeof(double), Unit.CELCIUS);
            listEntries.Add(new DeviceFieldProperty(field, true));

        }


        /// <summary>
        /// Maps a gate command to the transports this model accepts for it, matching the name
        /// exactly and case-sensitively. Four names are recognised. Any other name, for example
        /// "_Reboot", matches no case and leaves def empty, so the method returns null.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            // Starts as an empty nullable, which is what the method returns when no case matches.
            DeviceDefinitionCommandProperty? def = new DeviceDefinitionCommandProperty?();

            switch (gateCommand.Name)
            {
                case "_StartTracking":
                    def = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                    break;

                // _StopTracking is the one command allowed over both sms and gprs. The other three
                // list sms alone.
                case "_StopTracking":
                    def = new DeviceDefinitionCommandProperty(
                        gateCommand.Name,
                        new string[] { "sms", "gprs" });
                    break;

                case "_PollPosition":
                    def = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                    break;

                case "_GprsSettings":
                    def = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                    break;
            }

            return def;
        }
    }
}
