/*
 * Defines the e-track device type on top of AntaresDeviceDefinition. A fixed GUID, plus the name
 * and description "e-track", identify it. InstallMessageFields first takes the base fields. It
 * then adds an event code and five cellular fields to the device namespace as DeviceFieldProperty
 * entries. Finally it creates those five cellular fields again in the default namespace and hands
 * them to a MessageFieldWriter.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online;

namespace WelmeRel.Antares
{
    [Serialize]
    [Loadable(Description = "e-track", Installable = true)]
    public class ETrackDeviceDefinition : AntaresDeviceDefinition
    {
        public ETrackDeviceDefinition()
        {
            
        }
        
        [Serialize]
        public override System.Guid DefaultGuid
        {
            // A new Guid is parsed from the same literal on every get, so the value stays the same
            // across calls and instances.
            get { return new Guid("{EB4ED188-B084-41b7-AE97-F62AC665C656}");}
        }

        [Serialize]
        public override string Name
        {
            get
            {
                return "e-track";
            }
        }
        public override string Description
        {
            get
            {
                return "e-track";
            }
        }


        #region AntaresDeviceDefinition Members

        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // Base entries are added first, so in retListEntries they come before every field
            // added here.
            base.InstallMessageFields(deviceNamespace, retListEntries);

            //Order in retListEntries is important, as the in the properties window
            //it's used as the ShowOrder
            MessageField msgFieldEventCode = new MessageField("EventCode", "Event code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            // EventCode is the only field here that passes false as the second DeviceFieldProperty
            // argument; all the cellular fields below pass true.
            retListEntries.Add(new DeviceFieldProperty(msgFieldEventCode, false));
            //T100
            MessageField mccMessageField = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(mccMessageField, true));
            MessageField mncMessageField = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(mncMessageField, true));
            MessageField lac = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(lac, true));
            MessageField uccID = new MessageField("CellID", "Cell ID", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(uccID, true));
            MessageField nsl = new MessageField("GsmSignalLevel", "GSM Netowrk Signal level", deviceNamespace, typeof(Double), Privitix.Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(nsl, true));

            //
            // Store the additional fields in the global namespace as well, so that
            // messages without a namespace can also use them.
            //
            MessageNamespace globalNamespace = MessageNamespace.GetDefaultNamespace();
            // Only the five cellular fields are repeated in the default namespace; EventCode
            // exists in the device namespace alone.
            MessageFieldWriter writer = new MessageFieldWriter();

            writer.Add(new MessageField("MCC", "Mobile Country Code", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            writer.Add(new MessageField("MNC", "Mobile Network Code", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            writer.Add(new MessageField("LAC", "Local Area Code", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            writer.Add(new MessageField("CellID", "Cell ID", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            // This has the same name and type as the device-namespace GsmSignalLevel field, but a
            // shorter description text.
            writer.Add(new MessageField("GsmSignalLevel", "Network signal level", globalNamespace, typeof(Double), Privitix.Unit.NONE));
            // Update is called once, after all five global fields have been added to the writer.
            writer.Update();
        }

        #endregion
    }
}
