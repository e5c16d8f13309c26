/*
 * Describes the email device type for the loadable framework: a fixed default Guid, a name, a
 * description, and "Plain" as both namespace and protocol id. It answers the feature questions of
 * the DeviceDefinition base with null or false. It gives no default mapper entries, registers no
 * gate commands, has no device mapper support and requires no GUI input.
 */
using System;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Reflection;
using WelmeRel.Online.Command;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.Email
{
    /// <summary>
    /// Definition of a email device
    /// </summary>
    [Loadable(Description = "Email device",Installable = true)]
    [Serialize]
    public class EmailDeviceDefinition : DeviceDefinition
    {
        [Serialize]
        public override Guid DefaultGuid
        {
            // The Guid is parsed from a constant on each get, so every instance reports the same
            // default id.
            get { return new Guid("{A7992B94-EF98-4435-885D-D147585FC77B}"); }
        }

        [Serialize]
        public override string Name
        {
            get { return "Email Device"; }
        }

        /// <summary>
        /// Returns a description of this device.
        /// </summary>
        /// <returns>Returns a description</returns>
        public override string Description
        {
            get { return "Defines a device capabel to receive and or send Email messages"; }
        }

        /// <summary>
        /// Returns null for every field, so this definition supplies no default mapper entry for
        /// any message field.
        /// </summary>
        protected override Nullable<MessageFieldDictionaryEntry> InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            return null;
        }

        protected override string NamespaceName
        {
            get { return "Plain"; }
        }

        protected override string ProtocolID
        {
            get { return "Plain"; }
        }

        /// <summary>
        /// Null for every gate command, so no command property is registered for this device.
        /// </summary>
        protected override Nullable<DeviceDefinitionCommandProperty> RegisterCommad(GateCmd gateCommand)
        {
            return null;
        }

        [Serialize]
        public override bool SupportDeviceMapper { get { return false; } }

        /// <summary>
        /// Null rather than an empty sequence, so callers get no collection to enumerate.
        /// </summary>
        [Serialize]
        public override IEnumerable<string> RequireGuiInput { get { return null; } }
    }

}
