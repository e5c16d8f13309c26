using Privitix.Message;
using Privitix.Serialization;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;

namespace WelmeRel.Antares
{
    /// <summary>
    /// Base for the Antares models (Syrus, e-track): their fields go under the "Antares"
    /// namespace, ignition and the cell fields map to the default fields of the same name, and no
    /// commands are registered.
    /// </summary>
    public abstract class AntaresDeviceDefinition : DeviceDefinition
    {
        protected AntaresDeviceDefinition()
        {
        }

        [Serialize]
        protected override string NamespaceName
        {
            get
            {
                return "Antares";
            }
        }

        /// <summary>
        /// Maps a field to the default field of the same name when that field exists (the models
        /// write the cell fields to the default namespace themselves); other fields stay unmapped.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;
            MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "Ignition":
                case "MCC":
                case "MNC":
                case "LAC":
                case "CellID":
                case "GsmSignalLevel":
                    MessageField? outField = reader.FindMessageField(inField.Name, defaultNamespace);
                    if (outField != null)
                    {
                        entry = defaultMapper.NewFieldEntry(inField, outField.Value, inField.Name == "Ignition");
                    }
                    break;
            }
            return entry;
        }

        /// <summary>
        /// Returns null for every gate command: these models register no commands.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            return null;
        }
    }
}
