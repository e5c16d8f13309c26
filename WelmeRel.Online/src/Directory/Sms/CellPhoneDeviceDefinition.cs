using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Reflection;
using Privitix.Message;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.Sms
{
    /// <summary>
    /// Defines a device capable of receiving and or sending SMS messages
    /// </summary>
    [Loadable(Description = "Cell Phone", Installable = true)]
    [Serialize]
    public class CellPhoneDeviceDefinition : DeviceDefinition
    {
        /// <summary>
        /// The default Guid of the CellPhone Device Definition
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            // This fixed Guid identifies the definition. Changing it would make stored definitions
            // look like a different type.
            get { return new Guid("{CACC9BA6-7F77-4cda-A220-FE78785FC872}"); }
        }

        /// <summary>
        /// The default name of the CellPhone Device Definition
        /// </summary>
        [Serialize]
        public override string Name
        {
            get { return "Cell Phone"; }
        }

        /// <summary>
        /// A brief description of the CellPhone device definition
        /// </summary>
        public override string Description
        {
            get { return "Defines a device capable of receiving and or sending SMS messages"; }
        }

        #region internal definitions
        /// <summary>
        /// Install a message field that is valid for SendSms messages
        /// </summary>
        /// <param name="deviceNamespace">The namespace of the device, used when creating the message field</param>
        /// <param name="listField">Add a message to this list</param>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {
            // Declares the device's only message field. Its name must match the case label in
            // InstallDefaultMapperEntryFor and the field written by m_InstallMessageField.
            MessageField field = new MessageField("ChatMessage", "Chat text", deviceNamespace, typeof(string), Unit.NONE);
            listField.Add(new DeviceFieldProperty(field, false));
        }

        /// <summary>
        /// Sets a default mapping for a given internal field.
        /// </summary>
        /// <param name="inField">The internal field to map</param>
        /// <param name="defaultMapper">The mapper to add the entry to</param>
        /// <returns>Returns a <see cref="MessageFieldDictionaryEntry"/> for the field specified</returns>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            // Stays null for any field other than ChatMessage, and also when the default namespace
            // has no ChatMessage field, so no mapping is added in those cases.
            MessageFieldDictionaryEntry? retVal = null;
            MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader fieldReader = MessageFieldReader.GetReader();

            switch (inField.Name)
            {
                case "ChatMessage":
                    // Looks up the ChatMessage field in the default namespace.
                    // m_InstallMessageField creates it there during Install and Upgrade.
                    MessageField? outField = fieldReader.FindMessageField("ChatMessage", defaultNamespace);
                    if (outField != null)
                    {
                        retVal = defaultMapper.NewFieldEntry(inField, outField.Value, false);
                    }
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Install default mappings from internal device fields to other message fields
        /// </summary>
        /// <param name="deviceNamespace">The namespace of the device, used when creating the message field</param>
        /// <returns>A list of <see cref="DeviceFieldProperty"/>.  Returns null as cell phone does not install any default fields</returns>
        protected override IEnumerable<DeviceFieldProperty> InstallDefaultMessageFields(MessageNamespace deviceNamespace)
        {
            // Returns null rather than an empty sequence, so the base class has to accept null
            // here.
            return null;
        }

        /// <summary>
        /// Provides the name space name that is used when creating a <see cref="MessageNamespace"/>
        /// </summary>
        protected override string NamespaceName
        {
            get
            {
                // The same text "Plain" is used as both the namespace name and the protocol ID.
                return "Plain";
            }
        }

        /// <summary>
        /// Provides a text that is used for the negotiation process, used for instance when a
        /// msg siteprovider in listening inbound mode is connected to
        /// proxy server without a registered device to handle a specific
        /// inbound connection.
        /// </summary>
        protected override string ProtocolID
        {
            get
            {
                return "Plain";
            }
        }
        #endregion //internal definitions

        /// <summary>
        /// Information required about the device 
        /// </summary>
        [Serialize]
        public override IEnumerable<string> RequireGuiInput
        {
            // Tokens that tell the user interface which inputs to collect for this device, here a
            // name and an MSISDN.
            get { return new[] { "NAME", "MSISDN" }; }
        }

        /// <summary>
        /// No commands are registered for a cell phone
        /// </summary>
        /// <param name="gateCommand">The gate command object to process</param>
        /// <returns>Always returns null</returns>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(Online.Command.GateCmd gateCommand)
        {
            return null;
        }

        /// <summary>
        /// Install called when created a new CellPhoneDeviceDefinition
        /// </summary>
        /// <param name="typeInfo">Defines the type in the database</param>
        public override void Install(LoadableType typeInfo)
        {
            // The default-namespace ChatMessage field is written before the base install runs.
            // This order lets the default mapping find the field.
            m_InstallMessageField();

            base.Install(typeInfo);
        }

        /// <summary>
        /// Install called when the CellPhoneDeviceDefinition gets updated
        /// </summary>
        /// <param name="typeInfo">Defines the type in the database</param>
        public override void Upgrade(LoadableType typeInfo)
        {
            // Upgrade repeats the field install so that existing installations also get the field.
            m_InstallMessageField();

            base.Upgrade(typeInfo);
        }

        private static void m_InstallMessageField()
        {
            MessageNamespace nspaceDefault = MessageNamespace.GetDefaultNamespace();
            MessageFieldWriter fieldWriter = new MessageFieldWriter();
            // An ID of zero is passed as the first argument. Update then writes the field through
            // the field writer.
            fieldWriter.Add(
                new MessageField(0, nspaceDefault.ID,
                    "ChatMessage", "Chat text", typeof(string) /*node type*/,
                    Unit.NONE, "ChatMessage"));

            fieldWriter.Update();
        }
    }
}
