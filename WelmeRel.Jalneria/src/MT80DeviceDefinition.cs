/*
 * Describes a generation-two device model with a fixed Guid and name for serialization. It adds a
 * battery voltage to each report's status and maps an SOS field onto the default namespace.
 * m_Jalneria2FromDevice calls CustomStatus before the report is forwarded. The field and mapper
 * methods add their own entries first and then defer to MTDeviceDefinition.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalneria
{
    [SerializeAttribute]
    [LoadableAttribute(Description="Meitrack MT80", Installable = true)]
    public class MT80DeviceDefinition : MTDeviceDefinition
    {
        [SerializeAttribute]
        public override Guid DefaultGuid
        {
            get { return new Guid("{72620E90-FA13-478f-9FDA-C75018872FD9}"); }
        }

        [SerializeAttribute]
        public override string Name
        {
            get { return "Meitrack MT80"; }
        }

        public override string Description
        {
            get { return "Meitrack MT80"; }
        }

        #region Custom Status

        public override void CustomStatus(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
        {
            Int32 iVol = 0;
            // AD field 3 is parsed as invariant hex. If it is missing or not hex, no battery value
            // is set, but the base hook still runs.
            if (Int32.TryParse(meiSen.GetAdField(3), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out iVol))
            {
                // The reading is scaled as raw / 4096 * 3 * 2 and rounded to two decimals; "9F8" =
                // 2552 gives 0.623 * 6 = 3.738, stored as 3.74.
                dicStatus["BatteryVoltage"] = Math.Round(iVol / 4096.0 * 3 * 2, 2);
            }

            base.CustomStatus(meiSen, dicStatus);
        }

        /// <summary>
        /// The own fields SOS and BatteryVoltage go into the list before those added by the base
        /// class.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {
            MessageField field;

            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryVoltage", String.Empty, deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            base.InstallMessageFields(deviceNamespace, listField);
        }

        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;
            MessageNamespace std = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "SOS":
                    // Only SOS gets a mapping here; every other name, BatteryVoltage included,
                    // falls through to the base class.
                    entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("SOS", std).Value, true);
                    break;
            }

            if (!entry.HasValue)
                entry = base.InstallDefaultMapperEntryFor(inField, defaultMapper);

            return entry;
        }

        #endregion

        #region Properites

        public override JalneriaProtocolVersion ProtocolVersion
        {
            get { return JalneriaProtocolVersion.GenerationTwo; }
        }

        #endregion
    }
}
