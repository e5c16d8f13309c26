/*
 * Base for these tracker definitions. It fixes the namespace name Sanav and makes subclasses
 * supply an interval conversion and two capability flags, all read by the command executors. The
 * default mapper and command registration return null unless a subclass overrides them.
 */
using System;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using Privitix.Message;
using WelmeRel.Online.Command;

namespace WelmeRel.Sanav
{
    public abstract class SanavDeviceDefinition : DeviceDefinition
    {
        public abstract int TrackingInterval( int iIntervalInSeconds );

        protected override string NamespaceName
        {
            get { return "Sanav"; }
        }

        protected override Privitix.Message.MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            return null;
        }

        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            return null;
        }
        
        public abstract Boolean SupportsConfigPhoneNumberList { get; }
        public abstract Boolean SupportsDistanceInterval { get; }
        /// <summary>
        /// Defaults to false, so GPRS setup falls back to guest credentials.
        /// </summary>
        public virtual Boolean SupportsEmptyGprsCredentials { get { return false; } }
        public virtual void AddSignals(SanavReport report)
        {
            
        }
    }
}
