/*
 * Registers an installable chat definition for MVT600 devices, which supplies an MVT600 device
 * definition and, on install, reports chat limits: popup messages but no canned messages or
 * responses, with 199-character messages.
 */
using WelmeRel.Chat;
using Privitix.Reflection;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalneria.Chat
{ 
    [Loadable(Installable = true)]
    public class MVT600ChatDefinition:WelmeRel.Chat.ChatDefinition
	{
        public override DeviceDefinition CreateDeviceDefinition()
        {
            return new MVT600DeviceDefinition();
        }

        /// <summary>
        /// Each call builds and returns a new ChatProperties object.
        /// </summary>
        public override ChatProperties Install()
        {
            ChatProperties chatProperties = new ChatProperties();
            chatProperties.SupportCannedMessages = false;
            chatProperties.SupportCannedResponses = false;
            chatProperties.MaxMessageLength = 199;
            chatProperties.SupportPopupMessage = true;
            return chatProperties;
        }
	}
}
