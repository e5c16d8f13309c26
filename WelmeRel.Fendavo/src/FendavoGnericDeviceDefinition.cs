/*
 * Declares to the platform the fields a Fendavo device reports: one double Mileage in meters and
 * twenty booleans. Their names are the keys FendavoReport writes into its Status dictionary, which
 * FendavoProtocol passes on with each track point. No field gets a default mapper entry and no
 * gate command is registered, because both hooks return null. The device identifier shown under
 * the "Serial Number" label is the string that FendavoUdpListener.GetDeviceID takes from
 * FendavoReport.DeviceSerialNumber.
 */
using System;
using System.Collections.Generic;

using Privitix.Reflection;
using Privitix.Message;
using Privitix.Serialization;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;

namespace WelmeRel.Fendavo
{
    /// <summary>
    /// Device definition that declares the Fendavo data fields to the platform; it maps no fields
    /// by default and registers no commands.
    /// </summary>
    [Loadable(Description = "Generic Fendavo", Installable = true)]
    [Serialize]
    public class FendavoGnericDeviceDefinition : DeviceDefinition
    {
        /// <summary>
        /// A new Guid is parsed from the same constant on each get, so every call returns an equal
        /// value and the definition's identity does not vary between instances.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{E60C80D7-1086-42F7-A406-E725EDA89AB3}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Generic Fendavo"; }
        }

        public override string Description
        {
            get { return "Generic Fendavo"; }
        }

        /// <summary>
        /// Returning null for every field leaves all of them without a default mapper entry,
        /// whatever field the base class passes in.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            return null;
        }

        /// <summary>
        /// Each name declared here must match a key that FendavoReport puts in its Status
        /// dictionary, or that value has no declared field to land in.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> lstEntries)
        {
            #region Meters
            {
                // Mileage is the only numeric field; FendavoReport fills it from a 3-byte
                // big-endian counter, so values run from 0 to 16777215 and are stored as double to
                // match the declared type.
                MessageField f = new MessageField("Mileage", "", deviceNamespace, typeof(double), Privitix.Unit.METER);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            #endregion Meters
            #region Booleans
            {
                // Each boolean here is filled from one bit of the three status bytes in a position
                // report; for all but NeedReply the value is true when the bit is 0, e.g. ACC is
                // true when bit 0 of the first status byte is clear.
                MessageField f = new MessageField("ACC", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("FuelPumpCut", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("SignIn", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("Defencing", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("SOS", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("OverSpeed", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("StopOverTime", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("OutAreaAlarm", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("InAreaAlarm", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("FatigueDriving", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                // NeedReply is the one flag read without inversion: it is true when bit 1 of the
                // third status byte is set.
                MessageField f = new MessageField("NeedReply", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("AbnormalTemperature", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                // SelfDefineAlarm1 to 4 come from bits 1 to 4 of the first status byte, and
                // SelfDefineAlarm5 to 7 from bits 5 to 7 of the second.
                MessageField f = new MessageField("SelfDefineAlarm1", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("SelfDefineAlarm2", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("SelfDefineAlarm3", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("SelfDefineAlarm4", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("SelfDefineAlarm5", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("SelfDefineAlarm6", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("SelfDefineAlarm7", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            {
                MessageField f = new MessageField("DoorOpen", "", deviceNamespace, typeof(bool), Privitix.Unit.NONE);
                lstEntries.Add(new DeviceFieldProperty(f, true));
            }
            #endregion Booleans
        }

        /// <summary>
        /// Same string as FendavoProtocol.StringID and FendavoUdpListener.ProtocolID.
        /// </summary>
        protected override string NamespaceName
        {
            get { return "Fendavo"; }
        }

        /// <summary>
        /// Returns null for every gate command, so this device type accepts no commands.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            return null;
        }

        /// <summary>
        /// The value behind this label is FendavoReport.DeviceSerialNumber, 8 to 12 decimal digits
        /// built from four packet bytes.
        /// </summary>
        [Serialize]
        public override string DeviceIdentifierLabel
        {
            get { return "Serial Number"; }
        }
    }
}
