/*
 * Describes the Sierra Wireless MP700 device to the DeviceDefinition base by overriding its
 * members: a fixed GUID, name, description and the "Sierra" namespace name. It installs ten
 * boolean message fields in the device namespace. It maps three of them (Alarm1, BatteryLow,
 * Ignition) to fields found by name in the default namespace. It registers no commands.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Message;
using Privitix.Serialization;
using WelmeRel.Online.Command;

namespace WelmeRel.Sierra
{
    [Loadable(Description="Sierra MP700", Installable=true)]   
    [Serialize]
    public class MP700DeviceDefinition:DeviceDefinition
    {
        [Serialize]
        override public Guid DefaultGuid
        {
        get{
            // The same GUID string is parsed on every read, so each call returns an equal value.
            return new Guid("{24B0B95C-7F93-493f-8D62-8B3B141BC1EF}");
            }
        }
        [Serialize]
        override public string Name
        {
        get{
            return "Sierra Wireless MP700";
            }
        }

        override public string Description
        {
            get
            {
                return "Sierra Wireless MP700";
            }
        }
        override protected void InstallMessageFields(MessageNamespace deviceNamespace, List<Online.Directory.DeviceFieldProperty> listFields)
        {
            // Every field in this list is built the same way: an empty second argument, the bool
            // type, the BOOLEAN unit, and a property flag of true.
            MessageField fi = new MessageField("Digital1","",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
	        listFields.Add(new Online.Directory.DeviceFieldProperty(fi,true));  
            fi = new MessageField("Digital2","",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
	        listFields.Add(new Online.Directory.DeviceFieldProperty(fi,true)); 
            fi = new MessageField("Digital3","",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
	        listFields.Add(new Online.Directory.DeviceFieldProperty(fi,true)); 
            fi = new MessageField("Digital4","",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
	        listFields.Add(new Online.Directory.DeviceFieldProperty(fi,true));
            fi = new MessageField("Alarm1","",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
	        listFields.Add(new Online.Directory.DeviceFieldProperty(fi,true));
            fi = new MessageField("Alarm2","",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
	        listFields.Add(new Online.Directory.DeviceFieldProperty(fi,true));
            fi = new MessageField("Alarm3","",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
	        listFields.Add(new Online.Directory.DeviceFieldProperty(fi,true));
            fi = new MessageField("Alarm4","",deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
	        listFields.Add(new Online.Directory.DeviceFieldProperty(fi,true));
            
            // These two names must match the case labels in InstallDefaultMapperEntryFor exactly,
            // or they get no default mapping.
            fi = new MessageField("BatteryLow", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            listFields.Add(new Online.Directory.DeviceFieldProperty(fi, true));
            fi = new MessageField("Ignition", "", deviceNamespace, typeof(bool), Privitix.Unit.BOOLEAN);
            listFields.Add(new Online.Directory.DeviceFieldProperty(fi, true));  
            
        }
        /// <summary>
        /// Returns null for any field without a case below, so only three of the ten installed
        /// fields get a default mapping entry.
        /// </summary>
        override protected MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(
            MessageField inField, 
            MessageFieldDictionary defaultMapper
            )
        {
            MessageFieldDictionaryEntry? entry = null;
            MessageNamespace baseNamespace=MessageNamespace.GetDefaultNamespace();
            // The switch compares names as exact, case-sensitive strings. For example, a field
            // named "Alarm1" is paired with the base field "SOS", while "Alarm2" falls through and
            // returns null.
            MessageFieldReader mfr = MessageFieldReader.GetReader();
            switch(inField.Name)
            {
                case("Alarm1"):
                    entry = defaultMapper.NewFieldEntry(
                        inField,
                        mfr.FindMessageField("SOS", baseNamespace).Value,
                        true
                        );
                    break;
                case("BatteryLow"):
                    entry = defaultMapper.NewFieldEntry(
                        inField,
                        mfr.FindMessageField("Low Battery", baseNamespace).Value,
                        true
                        );
                    break;
                case("Ignition"):
                    entry = defaultMapper.NewFieldEntry(
                        inField,
                        mfr.FindMessageField("Ignition", baseNamespace).Value,
                        true
                        );
                    break;
            }

            return entry;
        }
        /// <summary>
        /// Returns null for every gate command, so this device gets no command properties.
        /// </summary>
        override protected DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            return null;
        }
        override protected string  NamespaceName
        {
            get{
                return "Sierra";
            }
        }
    }
}
