/*
 * Base for plugin handlers that turn object events into user-action log entries. Subclasses
 * subscribe in Register and fill a writer in Process. OnEvent, called for each event, creates the
 * writer, runs Process, completes a new entry with session, sender and time data, and stores it
 * only when a category and a message are set. Install and Upgrade register the subscriptions
 * through a fresh event manager, and an upgrade from an older version range first unsubscribes the
 * type. Two helpers turn objects into text, through either the template exporter or XML
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix.ObjectEvent;
using Privitix.Templating;
using System.Xml;
using System.IO;
using Privitix.Directory;
using WelmeRel.Online;
using WelmeRel.Terminal.UserAction.Handlers;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Serialization;
using NLog;

namespace WelmeRel.Terminal.UserAction
{
    [BaseType(Description = "UserAction event handler base.")]
    public abstract class UserActionEventHandlerBase: ISubscriber, ILoadable
    {
        /// <summary>
        /// Shared by all handler types; used only to log failures in OnEvent.
        /// </summary>
        static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region Reflection

        /// <summary>
        /// Called from Install and Upgrade with a newly created manager.
        /// </summary>
        public abstract void Register(ObjectEventManager em);

        #endregion

        #region InstallerBag

        public int ID
        {
            // Returns 0 for every handler type.
            get { return 0;   }
        }        

        #endregion
        #region ObjectEvents

        /// <summary>
        /// Receives a writer whose Confirmed is already true; leaving Category or Message empty
        /// prevents the entry from being stored.
        /// </summary>
        public abstract void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer);

        public void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
        {
            // Null senders are ignored, because the entry needs the sender's ID and type.
            if (sender != null)
            {
                // Stays null unless TryGetCurrentSession finds one; without a session no entry is
                // written, since the user and application IDs come from it.
                Session session = null;

                // Avoid deadlock if GateApplication.IsService, some dependency... and DAOFactory.RoundTripPoolID == PoolID.Default (0)
                                // This will happen when opening and closing websites that modify DAO entities.
                if (GateApplication.IsService && DAOFactory.RoundTripPoolID == DAOFactory.PoolID.Default)
                {
                }
                else if (Session.TryGetCurrentSession(out session))
                {
                    try
                    {
                        UserActionWriter writer = new UserActionWriter();
                        // Default for handlers that don't set the flag; removals and Begin events
                        // override it with false.
                        writer.Confirmed = true;

                        Process(sender, strOperation, arg, writer);

                        // Both fields must be non-empty; for example, a deploy event whose
                        // arguments fail the handler's check sets only Category and is dropped.
                        if (!string.IsNullOrEmpty(writer.Category) && !string.IsNullOrEmpty(writer.Message))
                        {
                            // New
                            if (writer.IsNew)
                            {
                                // Keeps a Guid the handler chose, such as one a later Completed
                                // event reloads; otherwise a random one is generated.
                                if (writer.Guid == Guid.Empty)
                                    writer.Guid = Guid.NewGuid();

                                // These fields are filled only for new entries, so an entry
                                // reloaded by Guid keeps its original user, object and time.
                                writer.UserID = session.UserID;
                                writer.ApplicationID = session.ApplicationID;
                                writer.ObjectID = sender.ID;
                                writer.ObjectType = sender.GetType().FullName;
                                // UTC, so stored times don't depend on the server's time zone.
                                writer.Time = DateTime.UtcNow;

                                // Object data that a handler filled itself takes precedence over
                                // this generic fallback.
                                if (writer.ObjectData == null)
                                {
                                    string strObjectData = this.m_GetObjectData(sender);
                                    writer.ObjectData = strObjectData;
                                }
                            }

                            // Insert / Update
                            writer.Update();
                        }
                    }
                    catch (Exception ea)
                    {
                        // The exception is logged with the sender type, ID and operation and is
                        // not rethrown, so a failure in Process or in storage stays inside this
                        // handler.
                        m_nlog.ErrorException(
                                              string.Format("Sender: {0}, Sender ID: {1}, Operation: {2}",
                                                            sender.GetType().ToString(),
                                                            sender.ID,
                                                            strOperation), ea);
                    }
                }
            }
        }

        /// <summary>
        /// Check if object is ITemplate or is defined with "Serialize". Else return null.
        /// </summary>
        private string m_GetObjectData(IPublisher sender)
        {
            string strObjectData = null;
            // The template check comes first, so a type that is both ITemplate and marked
            // Serialize is exported as a template; the cast requires ITemplate senders to derive
            // from BOItem, and throws otherwise.
            if (sender is ITemplate)
            {
                BOItem item = (BOItem)sender;
                List<BOItem> lstItems = new List<BOItem>();
                lstItems.Add(item);

                strObjectData = GetObjectDataITemplate(lstItems);
            }
            else if (sender.GetType().IsDefined(typeof(SerializeAttribute), true))
            {
                // IsDefined with inherit set to true also accepts the attribute when it is
                // declared on a base class.
                strObjectData = this.GetObjectDataSerialize(sender);
            }
            return strObjectData;
        }

        #endregion

        #region ILoadable Members

        public List<Type> Dependencies
        {
            get { return null; }
        }

        public void Install(LoadableType loadableType)
        {
            // Subscriptions are made here and in Upgrade only; Load does nothing.
            this.m_Register();
        }

        public void Upgrade(LoadableType loadableType)
        {
            // Cleanup runs before re-registering so that stale subscriptions are dropped first;
            // the Version constructor throws if either version string is malformed.
            this.m_CleanupFaultyRegistrations(new Version(loadableType.OldVersion), new Version(loadableType.Version));
            this.m_Register();
        }

        private void m_Register()
        {
            // Register's subscriptions go through this new manager instance.
            ObjectEventManager em = new ObjectEventManager();
            this.Register(em);

        }

        public void Load(LoadableType loadableType)
        {
            
        }

        #endregion
        /// <summary>
        /// Because of bug (UserActionManager was not a singleton) in version before 4.0.0.3810 we have to cleanup/unsubscribe if the plugins was upgraded
        /// </summary>
        private void m_CleanupFaultyRegistrations(Version versionFrom, Version versionTo)
        {
            if (versionFrom > new Version("0.0.0.0") && versionFrom < new Version("4.0.0.3810"))
            {
                ObjectEventManager em = new ObjectEventManager();
                em.UnsubscribeAll(this.GetType());
            }
        }

        protected string GetObjectDataITemplate(List<BOItem> lstItems)
        {
            string strObjectData = null;

            // The exporter writes into memory, and the stream is rewound so ReadToEnd starts at
            // the first byte instead of returning an empty string.
            using (MemoryStream stream = new MemoryStream())
            {
                TemplateExporter exporter = new TemplateExporter(lstItems, Privitix.Templating.TemplateMode.Edit);
                exporter.Export(stream);
                stream.Position = 0;

                using (StreamReader reader = new StreamReader(stream))
                {
                    strObjectData = reader.ReadToEnd();
                }
            }
            return strObjectData;
        }

        protected string GetObjectDataSerialize(object obj)
        {
            string strObjectData = null;
            using (MemoryStream stream = new MemoryStream())
            {
                // http://www.codeproject.com/KB/cs/Xml_Writer_Done_Right.aspx
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // UTF-8 without a byte order mark, so the text read back doesn't start with a BOM
                // character.
                settings.Encoding = new UTF8Encoding(false);

                // Disposing the XmlWriter before the rewind flushes its buffered output into the
                // stream; reading earlier could yield truncated XML.
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartDocument();
                    // Wraps whatever Serialize writes in an ObjectData root element.
                    writer.WriteStartElement("ObjectData");
                    Privitix.Serialization.Xml.Serialize(obj, writer);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                stream.Position = 0;

                // StreamReader defaults to UTF-8, which matches the encoding written above.
                using (StreamReader reader = new StreamReader(stream))
                {
                    strObjectData = reader.ReadToEnd();
                }
            }
            return strObjectData;
        }

        
    }
}
