using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Message;

namespace WelmeRel.Concox
{
    /// <summary>
    /// The GT230 reports the GT frames plus its own: cell tower (0x28), phone number and language
    /// (0x2A) and OBD data (0x8C). The GUID, Name and Description identify this model and should
    /// stay stable once devices are stored under them.
    /// </summary>
    [LoadableAttribute(Description = "Concox GT230",
        Installable = true)]
    [Serialize]
    public class ConcoxDeviceDefinitionGT230 : ConcoxDeviceDefinition
    {
        /// <summary>
        /// The OBD parameters of the 0x8C report by their ID: field name, unit and type. Report8C
        /// stores each value under the field name (and its effective flag under the name plus
        /// "_EffectiveStatus"); IDs not listed are skipped. Mileage comes in km and speed in km/h,
        /// which Report8C turns into meters and meters per second.
        /// </summary>
        public static readonly Dictionary<int, object[]> OBD_PARAMETERS = new Dictionary<int, object[]>()
        {
            { 0x28, new object[] { "OBDMileage", Privitix.Unit.METER, typeof(double) } },
            { 0x35, new object[] { "OBDSpeed", Privitix.Unit.METER_PER_SECOND, typeof(double) } },
        };

        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{96696C3F-45BC-4135-BF4B-F68876D93D97}"); }
        }
        [Serialize]
        public override String Name
        {
            get { return "Concox GT230"; }
        }
        public override string Description
        {
            get { return "Concox GT230"; }
        }
        /// <summary>
        /// Satellite count, ignition, the cell-tower fields, phone number and language, then one
        /// field and one effective flag for each OBD parameter.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField field = new MessageField("SatelliteCount", "", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // Named "Ignition" so that the base mapper links it to the default Ignition field.
            field = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CellID", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("PhoneNumber", "", deviceNamespace, typeof(string), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("Language", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));

            foreach (object[] arrParameter in OBD_PARAMETERS.Values)
            {
                field = new MessageField(arrParameter[0].ToString(), "", deviceNamespace, (Type)arrParameter[2], (string)arrParameter[1]);
                retListEntries.Add(new DeviceFieldProperty(field, true));
                field = new MessageField(arrParameter[0].ToString() + "_EffectiveStatus", "", deviceNamespace, typeof(double), Privitix.Unit.NONE);
                retListEntries.Add(new DeviceFieldProperty(field, true));
            }

            // The base call adds nothing, so this list is the whole set for the model.
            base.InstallMessageFields(deviceNamespace, retListEntries);
        }
    }
}
