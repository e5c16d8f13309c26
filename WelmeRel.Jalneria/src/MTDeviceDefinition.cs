/*
 * Shared base for the MT device definitions. It reports that a device password is supported and
 * supplies a default one. It offers CustomStatus as an empty hook that subclasses override to add
 * status values from a generation-two sentence. It also adds SatelliteCount and GsmSignal to the
 * field list before the inherited fields.
 */
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalneria
{
    public abstract class MTDeviceDefinition : JalneriaDeviceDefinition
    {
        #region WelmeRelClient DB section

        [SerializeAttribute]
        public override bool SupportsDevicePassword
        {
            get { return true; }
        }

        [SerializeAttribute]
        public override string DefaultDevicePassword
        {
            get { return "0000"; }
        }

        #endregion

        #region Custom Status

        /// <summary>
        /// Called by JalneriaTcpProtocol before each generation-two report is forwarded; this
        /// default adds nothing.
        /// </summary>
        public virtual void CustomStatus(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
        {
        }

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {
            MessageField field;

            field = new MessageField("SatelliteCount", string.Empty, deviceNamespace, typeof(double), Privitix.Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            field = new MessageField("GsmSignal", string.Empty, deviceNamespace, typeof(double), Privitix.Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, true));

            base.InstallMessageFields(deviceNamespace, listField);
        }

        #endregion
    }
}
