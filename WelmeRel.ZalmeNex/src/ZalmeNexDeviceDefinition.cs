using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using Unit = Privitix.Unit;

namespace WelmeRel.ZalmeNex {
    /// <summary>
    /// Shared base of the ZalmeNex models: namespace "ZalmeNex", the SOS field every report type
    /// can carry, _GprsSettings over SMS and the default mapping of the common fields.
    /// </summary>
    public abstract class ZalmeNexDeviceDefinition : DeviceDefinition {

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries) {
            MessageField field = new MessageField("SOS", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
        }

        /// <summary>
        /// SOS, Ignition, LowBattery, OdometerAcc and the trouble codes DTC01 to DTC05 map onto
        /// the default fields of the same meaning; a default field that does not exist gives no
        /// entry.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper) {
            string strDefaultName = null;
            bool bSaveChangesOnly = false;
            switch (inField.Name) {
                case "SOS":
                    strDefaultName = "SOS";
                    break;
                case "Ignition":
                    strDefaultName = "Ignition";
                    bSaveChangesOnly = true;
                    break;
                case "LowBattery":
                    strDefaultName = "Low Battery";
                    break;
                case "OdometerAcc":
                case "DTC01":
                case "DTC02":
                case "DTC03":
                case "DTC04":
                case "DTC05":
                    strDefaultName = inField.Name;
                    break;
            }

            if (strDefaultName == null)
                return null;

            MessageField? outField = MessageFieldReader.GetReader().FindMessageField(strDefaultName, MessageNamespace.GetDefaultNamespace());
            return outField != null ? defaultMapper.NewFieldEntry(inField, outField.Value, bSaveChangesOnly) : (MessageFieldDictionaryEntry?)null;
        }

        /// <summary>
        /// Only _GprsSettings is registered, over SMS.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand) {
            switch (gateCommand.Name) {
                case "_GprsSettings":
                    return new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                default:
                    return null;
            }
        }

        protected override string NamespaceName {
            get { return "ZalmeNex"; }
        }
    }
}
