/*
 * Sets up the Falcom device namespace that concrete Falcom models build on. Only the _GprsSettings
 * command is registered, and it is tagged with "sms". A device field named SOS is mapped onto the
 * SOS field of the default namespace. Field installation is left empty, so subclasses add their
 * own fields before calling base.
 */
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;

namespace WelmeRel.Falcom
{
    public abstract class FalcomDeviceDefinition : DeviceDefinition
    {
        #region Abstract Members

        /// <summary>
        /// This is empty so that subclass overrides can add fields and still call base without side
        /// effects.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {}

        #endregion Abstract Members

        #region Protected Overridden Members

        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            // Any command other than _GprsSettings returns null, so no property is registered for
            // it here.
            switch (gateCommand.Name)
            {
                case "_GprsSettings":
                    return new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });

                default:
                    return null;
            }
        }

        protected override string NamespaceName
        {
            get { return "Falcom"; }
        }

        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField,
                                                                                     MessageFieldDictionary defaultMapper)
        {
            // The SOS target is looked up in the default namespace rather than the device
            // namespace, so Falcom SOS data lands on the shared SOS field.
            MessageNamespace definitionNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader definitionReader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "SOS":
                    return defaultMapper.NewFieldEntry(inField,
												definitionReader.FindMessageField("SOS",
                                                                                  definitionNamespace).Value,
                                                       false);

                // Fields other than SOS get no default mapping from this definition.
                default:
                    return null;
            }
        }

        #endregion Protected Overridden Members
    }
}
