/*
 * Three selectable IntelliTrac device definitions (X1, X1 Plus, X1 Pro) share one abstract family
 * base, which installs the device's message fields, registers the gate commands it supports, and
 * pulls odometer and custom data out of incoming status reports. The concrete classes add no
 * behaviour of their own: each returns a fixed GUID, a name, a description and an angular-tracking
 * flag, which is false for X1 and true for Plus and Pro. AddStatusMessages lets the base fill the
 * status dictionary first and then writes to the keys OdometerAcc, RFID and CustomData. Those keys
 * match field names declared in InstallMessageFields, so a rename in one place must be made in the
 * other.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Serialization;
using static Privitix.Unit;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// CydaTro IntelliTrac X1.
    /// </summary>
    [Serialize, Loadable(Description = "CydaTro IntelliTrac X1", Installable = true)]
    public class X1DeviceDefinition : X1FamilyDeviceDefinition
    {
        /// <summary>
        /// Fixed GUID returned on every read; each model in this file returns a different value, so
        /// the three stay distinct when serialized.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                return new Guid("{508D15CD-7A88-4cb6-AC1F-62E9251EE61E}");
            }
        }

        /// <summary>
        /// Name and Description return the same literal.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get
            {
                return "IntelliTrac X1";
            }
        }

        public override string Description
        {
            get
            {
                return "IntelliTrac X1";
            }
        }

        /// <summary>
        /// Plain X1 reports no angular tracking, while the Plus and Pro variants return true.
        /// </summary>
        public override bool SupportsAngularTracking
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// CydaTro IntelliTrac X1.
    /// </summary>
    public abstract class X1FamilyDeviceDefinition : XFamilyDeviceDefinition
    {
        /// <summary>
        /// Installs all fields used by this device.
        /// Called when this device has been selected.
        /// </summary>
        /// <param name="deviceNamespace"></param>
        /// <param name="listFields"></param>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
            // Every field is wrapped in a DeviceFieldProperty whose second argument is true for
            // the inputs, outputs, odometer and report ID, and false for the three string fields
            // CustomData, RFID and MMSG.
            MessageField fld = new MessageField("Input1", "Input1", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input2", "Input2", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input3", "Input3", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Input4", "Input4", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            // CustomData and RFID are the keys that AddStatusMessages fills, depending on the
            // report ID.
            fld = new MessageField("CustomData", "Custom data added last to report.", deviceNamespace, typeof(System.String), NONE);
            listFields.Add(new DeviceFieldProperty(fld, false));
            fld = new MessageField("RFID", "RFID tag.", deviceNamespace, typeof(System.String), NONE);
            listFields.Add(new DeviceFieldProperty(fld, false));
            // Declared in METER; AddStatusMessages multiplies the parsed report value by 1000
            // before storing it under this name.
            fld = new MessageField("OdometerAcc", "Odometer", deviceNamespace, typeof(System.Double), METER);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output1", "Output1", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output2", "Output2", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output3", "Output3", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Output4", "Output4", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("ReportID", "Report ID field.", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("MMSG", "MMSG data", deviceNamespace, typeof(System.String), NONE);
            listFields.Add(new DeviceFieldProperty(fld, false));
        }

        /// <summary>
        /// Called when a command is to be registered to the Gate.
        /// Valid commands depends on the device, for example, not all devices
        /// supports '_StartTracking'.
        /// If a command have a default value, it should be named '[command]_Default' and calculated here.
        /// If a user should be prompted for a value, do this in the command class instead. See for example 'SetAlarm'.
        /// </summary>
        /// <param name="gateCommand"></param>
        /// <returns>The command to register to the Gate or null if not supported by this device.</returns>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(WelmeRel.Online.Command.GateCmd gateCommand)
        {
            // Stays null for any command name not matched below, which tells the caller this
            // device does not support it.
            DeviceDefinitionCommandProperty? retVal = null;
            switch (gateCommand.Name)
            {
                case "_StartTracking":
                    {
                        // The array holds one comma-joined string, "sms,gprs", not two separate
                        // entries; the next two cases use the same value.
                        retVal = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms,gprs" });
                        break;
                    }
                case "_StopTracking":
                    {
                        retVal = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms,gprs" });
                        break;
                    }
                case "_PollPosition":
                    {
                        retVal = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms,gprs" });
                        break;
                    }
                case "_GprsSettings":
                    {
                        // GPRS settings are registered with "sms" alone, unlike the three tracking
                        // and poll commands.
                        retVal = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });

                        break;
                    }
            }

            return retVal;
        }

        public override void AddStatusMessages(CydaTroRP rp, Dictionary<string, object> dicStatus)
        {
            // The direct cast throws InvalidCastException if ToSentence returns any other sentence
            // type.
            CydaTroSentence nmeaSentence = (CydaTroSentence)rp.ToSentence();
            string odString = null;
            // The base entries go in first, and the indexer assignments below replace any entry
            // with the same key.
            base.AddStatusMessages(rp, dicStatus);

            // Field 12 carries either an odometer reading or custom data; the code tells them
            // apart by whether the text contains a decimal point.
            odString = nmeaSentence.GetField(12);

            // A missing field 12 adds nothing more, not even field 13.
            if (odString == null) { }
            else
            {
                string customData = null;

                // Only text with a dot is tried as a number, so "12345" is kept as custom data
                // even though it is numeric, and "ABC123" also becomes custom data.
                if (odString.IndexOf('.') != -1)
                {
                    // For "1234.5", OdometerAcc becomes 1234500 and field 13 becomes the custom
                    // data. An NmeaFormatException stores no odometer and keeps field 12 as the
                    // custom data; any other exception type propagates.
                    try
                    {
                        double odValue = Parser.ParseNmeaDouble(odString);
                        // Field 13 may be null, in which case no RFID or CustomData entry is
                        // written.
                        customData = nmeaSentence.GetField(13);
                        double dAccOd = (odValue * 1000);

                        dicStatus["OdometerAcc"] = dAccOd;
                    }
                    catch (NmeaFormatException)
                    {
                        // if the value is not a double, it must be something else
                        customData = odString;
                    }
                }
                else
                {
                    customData = odString;
                }

                if (customData != null)
                {
                    // For report ID 21 the value is stored as RFID, taken from field 13 when
                    // field 12 held the odometer.
                    if (rp.ReportID == 21) // Checkin, RFID tag
                    {
                        // Stored under RFID only when ReportID is exactly 21; every other report
                        // ID writes CustomData.
                        dicStatus["RFID"] = customData;
                    }
                    else
                    {
                        dicStatus["CustomData"] = customData;
                    }
                }


            }
        }
    }

    /// <summary>
    /// CydaTro IntelliTrac X1 Plus.
    /// </summary>
    [Serialize, Loadable(Description = "CydaTro IntelliTrac X1 Plus", Installable = true)]
    public class X1PlusDeviceDefinition : X1FamilyDeviceDefinition
    {
        /// <summary>
        /// Distinct fixed GUID for the Plus model.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                return new Guid("{14AAB663-42D8-479b-9DB3-57EB09B54656}");
            }
        }

        /// <summary>
        /// Name and Description return the same literal.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get
            {
                return "IntelliTrac X1 Plus";
            }
        }

        public override string Description
        {
            get
            {
                return "IntelliTrac X1 Plus";
            }
        }

        /// <summary>
        /// Plus reports angular tracking, unlike the plain X1.
        /// </summary>
        public override bool SupportsAngularTracking
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// CydaTro IntelliTrac X1 Pro.
    /// </summary>
    [Serialize, Loadable(Description = "CydaTro IntelliTrac X1 Pro", Installable = true)]
    public class X1ProDeviceDefinition : X1FamilyDeviceDefinition
    {
        /// <summary>
        /// Distinct fixed GUID for the Pro model.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get
            {
                return new Guid("{27733E54-CFA2-47d1-96C9-0943E5AE7BB7}");
            }
        }

        /// <summary>
        /// Name and Description return the same literal.
        /// </summary>
        [Serialize]
        public override string Name
        {
            get
            {
                return "IntelliTrac X1 Pro";
            }
        }

        public override string Description
        {
            get
            {
                return "IntelliTrac X1 Pro";
            }
        }

        /// <summary>
        /// Pro reports angular tracking, the same as Plus.
        /// </summary>
        public override bool SupportsAngularTracking
        {
            get
            {
                return true;
            }
        }
    }
}
