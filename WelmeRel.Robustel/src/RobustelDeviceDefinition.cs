using System;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;

namespace WelmeRel.Robustel
{
    /// <summary>
    /// Device definition of the Robustel devices: namespace "Robustel" (the listeners' protocol ID).
    /// They report positions only, so no fields of their own are installed.
    /// </summary>
    [Loadable(Description = "Robustel Generic", Installable = true)]
    [Serialize]
    public class RobustelDeviceDefinition : DeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{B31DEEBC-5C9A-4F9F-AE78-E61BD6D9627A}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Robustel Generic"; }
        }

        public override string Description
        {
            get { return "Robustel Generic"; }
        }

        [Serialize]
        public override string DeviceIdentifierLabel
        {
            get { return "ID"; }
        }

        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            return null;
        }

        /// <summary>
        /// No command of namespace "Robustel" is built in.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            return null;
        }

        protected override string NamespaceName
        {
            get { return "Robustel"; }
        }
    }
}
