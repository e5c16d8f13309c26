/*
 * Keeps the ChannelNotifier type available as a Notifier that does no work. Notify,
 * NotifierTypeName and VirtualASCXFilePath throw NotImplementedException. Persistence and template
 * import or export calls return without doing anything.
 */
using Privitix.IocSetup;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Privitix.Localization;
using Privitix.Reflection;
using Privitix.Templating;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Text;

namespace WelmeRel.Online.Notification.Channel
{
    /// <summary>
    /// This class is a NOP implementation since Channel Notifier are not available anymore. With this a class in forums-code
    /// do not break.
    /// </summary>
    [Obsolete("Removed. This is just a NOP implementation to not break third party code")]
    public class ChannelNotifier : Notifier
    {
        /// <summary>
        /// These properties are plain auto-properties; no value set here is saved, since Update
        /// does nothing.
        /// </summary>
        public string Name { get; set; }
        public int ApplicationID { get; set; }
        public string MessageTemplateText { get; set; }
        public int ChannelID { get; set; }

        public override string NotifierTypeName
        {
            // Any caller that lists or displays notifier types by name gets an exception from this
            // instance.
            get { throw new NotImplementedException(); }
        }

        public override void Notify(NotificationContext context)
        {
            throw new NotImplementedException();
        }

        public override string VirtualASCXFilePath
        {
            get { throw new NotImplementedException(); }
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
        } 

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
        }

        public override List<TemplateVariable> VariableDependencies
        {
            get
            {
                // A new empty list is returned on each read, so this notifier adds no template
                // variable dependencies.
                return new List<TemplateVariable>();
            }
        }

        public override bool TemplateSkipObject
        {
            get
            {
                // Returning true marks the object as one to skip in template handling, so the
                // empty import and export methods carry no data.
                return true;
            }
        }


        /// <summary>
        /// No ops.
        /// </summary>
        public override void Update()
        {
        }

        /// <summary>
        /// No ops.
        /// </summary>
        public override void Remove()
        {
        }


        /// <summary>
        /// No ops.
        /// </summary>
        public override void LoadByID(int iID)
        {
        }
    }
}
