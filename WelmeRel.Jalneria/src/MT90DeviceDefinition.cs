/*
 * Describes a generation-two device model much like MT80DeviceDefinition, with its own Guid and
 * name. It scales the battery reading against 3.3 rather than 3 and also derives a battery
 * percentage. It declares eight fields (event, SOS, two battery fields and four cell-network
 * fields) ahead of the inherited ones, and maps only SOS onto the default namespace itself.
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
    [LoadableAttribute(Description="Meitrack MT90", Installable = true)]
    public class MT90DeviceDefinition : MTDeviceDefinition
    {
        [SerializeAttribute]
        public override Guid DefaultGuid
        {
            get { return new Guid("{E30A254F-19B5-4fd4-8B8B-3EA9EC9D06F8}"); }
        }

        [SerializeAttribute]
        public override string Name
        {
            get { return "Meitrack MT90"; }
        }

        public override string Description
        {
            get { return "Meitrack MT90"; }
        }

        #region Custom Status

        public override void CustomStatus(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
        {
            Int32 iVol = 0;
            // AD field 3 is parsed as invariant hex. If that fails, neither battery key is set,
            // and the base hook still runs.
            if (Int32.TryParse(meiSen.GetAdField(3), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out iVol))
            {
                // Voltage is raw / 4096 * 3.3 * 2, rounded to two decimals; "9F8" = 2552 gives
                // 0.623 * 6.6 = 4.112, stored as 4.11.
                dicStatus["BatteryVoltage"] = Math.Round(iVol / 4096.0 * 3.3 * 2, 2);
                // The level maps raw 2114 to 0 and 2606 (2114 + 492) to 100. For example, 2552
                // gives 438 * 100 / 492 = 89.02, rounded to 89 using the default to-even midpoint
                // rule. Nothing clamps the result, so readings outside that range give levels
                // below 0 or above 100.
                dicStatus["BatteryLevel"] = Math.Round((iVol - 2114.0) * 100 / 492);
            }

            base.CustomStatus(meiSen, dicStatus);
        }

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {
            MessageField field;

            field = new MessageField("EventID", String.Empty, deviceNamespace, typeof(double), Privitix.Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(Boolean), Privitix.Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryVoltage", String.Empty, deviceNamespace, typeof(double), Privitix.Unit.VOLT);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("BatteryLevel", String.Empty, deviceNamespace, typeof(double), Privitix.Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("CellID", String.Empty, deviceNamespace, typeof(double), Privitix.Unit.NONE);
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
                    // Only SOS is mapped here; all other names fall through to the base class.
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
