/*
 * Turns object-change events into user-action log entries. Each handler class subscribes to named
 * operations ("Update", "Removing", "Load", "Login") on one or more publisher types. Each then
 * fills the supplied UserActionWriter with a category, a readable message and, where needed, a
 * Guid and a Confirmed flag. Most "Update" events carry an object[] of {Guid, added flag}: a true
 * flag logs an addition, an empty Guid logs a plain update, and any other Guid makes the writer
 * load the stored entry and mark it confirmed. "Removing" events carry a bare Guid and leave the
 * entry unconfirmed. The tag handler also attaches XML object data for role and user tags.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Privitix.ObjectEvent;
using Privitix.Web.UI.Workspace;
using WelmeRel.Tracks;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Message;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Directory;
using Privitix.Directory.Security;

namespace WelmeRel.Terminal.UserAction.Handlers
{
    /// <summary>
    /// TrackInfo handler.
    /// </summary>
    [LoadableAttribute(
        Description="TrackInfo handler.",
        Installable=true
    )]
    public class TrackInfoHandler : UserActionEventHandlerBase
    {
        /// <summary>
        /// Subscribes this handler type to three TrackInfo operations from any publisher, so the
        /// event manager routes them to Process; an operation not subscribed here never reaches
        /// Process.
        /// </summary>
        public override void Register(Privitix.ObjectEvent.ObjectEventManager em)
        {
            em.Subscribe(EventPublisher.All, typeof(TrackInfo), Listener.All, GetType(), "Removing");
            em.Subscribe(EventPublisher.All, typeof(TrackInfo), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(TrackInfo), Listener.All, GetType(), "Load");
        }

        /// <summary>
        /// The sender is cast straight to TrackInfo, so this handler relies on Register subscribing
        /// only to TrackInfo events; any other sender type would throw InvalidCastException.
        /// </summary>
        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            TrackInfo track = (TrackInfo)sender;

            writer.Category = "Tracks";

            // Operation names are matched ignoring case with invariant culture, so "removing" and
            // "REMOVING" take this branch; an unknown operation leaves only the category set.
            if (String.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // For "Removing" the argument is a bare Guid, stored on the writer together with
                // an unconfirmed message built from the track still in memory. With ID 42 and name
                // "North", the message reads "Removed track 'North' (42)." because index {1} is
                // the name and {0} the ID.
                Guid guid = (Guid)arg;

                writer.Guid = guid;
                writer.Message = String.Format("Removed track '{1}' ({0}).", track.ID, track.Name);
                writer.Confirmed = false;
                
            }
            else if(String.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Unlike the other handlers' "Update" events, a track update passes the Guid
                // directly rather than an object[] pair, so there is no added flag and every
                // update goes through LoadByGuid.
                Guid guid = (Guid)arg;

                //
                // Update. To use old object to log into UserActions
                //
                writer.LoadByGuid(guid);
                // The entry is marked confirmed after LoadByGuid has loaded the logged record for
                // this Guid.
                writer.Confirmed = true;
            }
            else if (String.Compare(strOperation, "Load", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Viewing a track sets only a message, giving the time range as "{2} - {3} UTC";
                // no Guid or Confirmed value is set in this branch.
                writer.Message = String.Format("Viewed track '{1}' {2} - {3} UTC ({0}).", track.ID, track.Name, track.MinTimeStamp, track.MaxTimeStamp);
            }
        }
    }

    /// <summary>
    /// ViewWriter handler.
    /// </summary>
    [LoadableAttribute(
        Description="ViewWriter handler.",
        Installable=true
    )]
    public class ViewWriterHandler : UserActionEventHandlerBase
    {
        /// <summary>
        /// Same subscription pattern as the track handler, limited to ViewWriter "Update" and
        /// "Removing".
        /// </summary>
        public override void Register(Privitix.ObjectEvent.ObjectEventManager em)
        {
            em.Subscribe(EventPublisher.All, typeof(ViewWriter), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(ViewWriter), Listener.All, GetType(), "Removing");
        }

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            ViewWriter view = (ViewWriter)sender;

            writer.Category = "Views";

            if (String.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // View updates carry object[] {Guid, bool added}; a shorter array or different
                // element types would throw on these casts.
                object[] param = (object[])arg;

                Guid guid = (Guid)param[0];
                bool added = (bool)param[1];

                // The added flag is checked before the Guid, so an addition logs "Added" whatever
                // Guid comes with it.
                if (added)
                {
                    writer.Message = String.Format("Added view '{1}' ({0}).", view.ID, view.Name);
                }
                else if (guid == Guid.Empty)
                {
                    // An empty Guid with added false means there is no stored entry to load, so a
                    // new "Updated" message is written from the current view instead.
                    writer.Message = String.Format("Updated view '{1}' ({0}).", view.ID, view.Name);
                }
                else
                {
                    //
                    // Update. To use old object to log into UserActions
                    //
                    writer.LoadByGuid(guid);
                    // A non-empty Guid for an existing view loads the entry saved under that Guid
                    // and confirms it instead of writing a new message.
                    writer.Confirmed = true;
                } 
            }
            else if (String.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Removal logs an unconfirmed entry keyed by the passed Guid, with the message
                // taken from the view object before it is gone.
                Guid guid = (Guid)arg;

                writer.Guid = guid;
                writer.Message = String.Format("Removed view '{1}' ({0}).", view.ID, view.Name);
                writer.Confirmed = false;
            }
        }
    }

    /// <summary>
    /// WorkspaceWriter handler.
    /// </summary>
    [LoadableAttribute(
        Description="WorkspaceWriter handler.",
        Installable=true
    )]
    public class WorkspaceWriterHandler : UserActionEventHandlerBase
    {
        /// <summary>
        /// Workspace writers follow the view handler's protocol exactly: "Update" with an object[]
        /// {Guid, added} pair and "Removing" with a bare Guid.
        /// </summary>
        public override void Register(Privitix.ObjectEvent.ObjectEventManager em)
        {
            em.Subscribe(EventPublisher.All, typeof(WorkspaceWriter), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(WorkspaceWriter), Listener.All, GetType(), "Removing");
        }

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            // The cast assumes only WorkspaceWriter publishers are subscribed.
            WorkspaceWriter ws = (WorkspaceWriter)sender;

            writer.Category = "Workspaces";

            if (String.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                object[] param = (object[])arg;

                Guid guid = (Guid)param[0];
                bool added = (bool)param[1];

                // Same order as for views: added first, then the empty-Guid update, then loading
                // the stored entry.
                if (added)
                {
                    writer.Message = String.Format("Added workspace '{1}' ({0}).", ws.ID, ws.Name);
                }
                else if (guid == Guid.Empty)
                {
                    writer.Message = String.Format("Updated workspace '{1}' ({0}).", ws.ID, ws.Name);
                }
                else
                {
                    //
                    // Update. To use old object to log into UserActions
                    //
                    writer.LoadByGuid(guid);
                    writer.Confirmed = true;
                }
            }
            else if (String.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // The Guid marks which logged entry this removal belongs to; it stays unconfirmed.
                Guid guid = (Guid)arg;

                writer.Guid = guid;
                writer.Message = String.Format("Removed workspace '{1}' ({0}).", ws.ID, ws.Name);
                writer.Confirmed = false;
            }
        }
    }

    /// <summary>
    /// Geofence handler.
    /// </summary>
    [LoadableAttribute(
        Description="Geofence handler.",
        Installable=true
    )]
    public class GeofenceHandler : UserActionEventHandlerBase
    {
        /// <summary>
        /// Three geofence kinds are subscribed separately, and all six subscriptions lead to the
        /// one Process method below.
        /// </summary>
        public override void Register(Privitix.ObjectEvent.ObjectEventManager em)
        {
            em.Subscribe(EventPublisher.All, typeof(CircularGeofence), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(CircularGeofence), Listener.All, GetType(), "Removing");
            em.Subscribe(EventPublisher.All, typeof(PolygonGeofence), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(PolygonGeofence), Listener.All, GetType(), "Removing");
            em.Subscribe(EventPublisher.All, typeof(RouteGeofence), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(RouteGeofence), Listener.All, GetType(), "Removing");
        }

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            // Casting to the common Geofence type lets one code path serve circular, polygon and
            // route geofences alike, using only ID and Name.
            Geofence geofence = (Geofence)sender;

            writer.Category = "Geofences";

            if (String.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                object[] param = (object[])arg;

                Guid guid = (Guid)param[0];
                bool added = (bool)param[1];

                // Example: added true with geofence ID 7 named "Depot" gives "Added geofence
                // 'Depot' (7).".
                if (added)
                {
                    writer.Message = String.Format("Added geofence '{1}' ({0}).", geofence.ID, geofence.Name);
                }
                else if (guid == Guid.Empty)
                {
                    writer.Message = String.Format("Updated geofence '{1}' ({0}).", geofence.ID, geofence.Name);
                }
                else
                {
                    //
                    // Update. To use old object to log into UserActions
                    //
                    writer.LoadByGuid(guid);
                    writer.Confirmed = true;
                }
            }
            else if (String.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Removal takes a bare Guid, as in the other handlers.
                Guid guid = (Guid)arg;

                writer.Guid = guid;
                writer.Message = String.Format("Removed geofence '{1}' ({0}).", geofence.ID, geofence.Name);
                writer.Confirmed = false;
            }
        }
    }

    /// <summary>
    /// User handler.
    /// </summary>
    [LoadableAttribute(
        Description="User handler.",
        Installable=true
    )]
    public class UserHandler : UserActionEventHandlerBase
    {
        public override void Register(Privitix.ObjectEvent.ObjectEventManager em)
        {
            // GateUser events are subscribed, and Process reads the sender through the User type.
            em.Subscribe(EventPublisher.All, typeof(GateUser), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(GateUser), Listener.All, GetType(), "Removing");

        }

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            User user = (User)sender;

            writer.Category = "Users";

            // User updates follow the same {Guid, added} protocol and label the entry with
            // Username.
            if (String.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                object[] param = (object[])arg;

                Guid guid = (Guid)param[0];
                bool added = (bool)param[1];

                if (added)
                {
                    writer.Message = String.Format("Added user '{1}' ({0}).", user.ID, user.Username);
                }
                else if (guid == Guid.Empty)
                {
                    writer.Message = String.Format("Updated user '{1}' ({0}).", user.ID, user.Username);
                }
                else
                {
                    //
                    // Update. To use old object to log into UserActions
                    //
                    writer.LoadByGuid(guid);
                    writer.Confirmed = true;
                }
            }
            else if (String.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                Guid guid = (Guid)arg;

                writer.Guid = guid;
                // The removal message uses OriginalUsername rather than Username, so the entry
                // shows the name held in that property.
                writer.Message = String.Format("Removed user '{1}' ({0}).", user.ID, user.OriginalUsername);
                writer.Confirmed = false;
            }
        }

    }

    /// <summary>
    /// TagWriter handler.
    /// </summary>
    [LoadableAttribute(
        Description="TagWriter handler.",
        Installable=true
    )]
    public class TagWriterHandler : UserActionEventHandlerBase
    {
        public override void Register(Privitix.ObjectEvent.ObjectEventManager em)
        {
            // Four tag writer types are subscribed for "Update" and "Removing"; all of them are
            // handled through the shared TagWriter type in Process.
            em.Subscribe(EventPublisher.All, typeof(UserTagWriter), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(UserTagWriter), Listener.All, GetType(), "Removing");

            em.Subscribe(EventPublisher.All, typeof(GeofenceTagWriter), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(GeofenceTagWriter), Listener.All, GetType(), "Removing");

            em.Subscribe(EventPublisher.All, typeof(CommandTagWriter), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(CommandTagWriter), Listener.All, GetType(), "Removing");

            em.Subscribe(EventPublisher.All, typeof(RoleTagWriter), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(RoleTagWriter), Listener.All, GetType(), "Removing");
        }

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            // Only ID and Name from the base TagWriter are used for messages; the subtype matters
            // only for the object data step at the end.
            Privitix.Directory.TagWriter tag = (Privitix.Directory.TagWriter)sender;

            writer.Category = "Tags";

            if (String.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                object[] param = (object[])arg;

                Guid guid = (Guid)param[0];
                bool added = (bool)param[1];

                // Tag updates use the same {Guid, added} pair as views and workspaces.
                if (added)
                {
                    writer.Message = String.Format("Added tag '{1}' ({0}).", tag.ID, tag.Name);
                }
                else if (guid == Guid.Empty)
                {
                    writer.Message = String.Format("Updated tag '{1}' ({0}).", tag.ID, tag.Name);
                }
                else
                {
                    //
                    // Update. To use old object to log into UserActions
                    //
                    writer.LoadByGuid(guid);
                    writer.Confirmed = true;
                }
            }
            else if (String.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Removal stores the Guid and an unconfirmed message.
                Guid guid = (Guid)arg;

                writer.Guid = guid;
                writer.Message = String.Format("Removed tag '{1}' ({0}).", tag.ID, tag.Name);
                writer.Confirmed = false;
            }

            // Object data is filled only if nothing has set it yet, whichever branch ran. Role
            // tags are matched by exact type, while user tags are matched with "is", which also
            // accepts subclasses. Geofence and command tags get no extra data here.
            if (writer.ObjectData == null && tag.GetType().Equals(typeof(RoleTagWriter)))
                writer.ObjectData = m_GetRoleObjectData(tag as RoleTagWriter);
            else if(writer.ObjectData == null && tag is UserTagWriter)
            {
                // The explicit cast is needed because m_GetObjectData takes the UserTagWriter
                // subtype to reach its UserIDs.
                UserTagWriter userTag = (UserTagWriter)tag;
                writer.ObjectData = m_GetObjectData(userTag);
            }
        }

        /// <summary>
        /// Builds the object data string for a user tag from the base class template output, adding
        /// the tag's user IDs when there are any.
        /// </summary>
        private string m_GetObjectData(UserTagWriter obj)
        {
            //
            // Get ObjectData as ITemplate string
            //
            List<Privitix.DAO.BOItem> list = new List<Privitix.DAO.BOItem>();
            // GetObjectDataITemplate takes a list of items, so the single tag is wrapped in a
            // one-element list.
            list.Add(obj);

            string strObjectData = GetObjectDataITemplate(list);

            // With no user IDs the template string is returned unchanged, and the XML parse and
            // rewrite below are skipped.
            if (obj.UserIDs.Count > 0)
            {
                //
                // Insert UserIDs into ITemplate xml
                //
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // A null resolver stops LoadXml from fetching external resources such as DTDs
                // while parsing the template.
                doc.XmlResolver = null;
                doc.LoadXml(strObjectData);

                // The template elements are in a namespace, so the XPath below needs a prefix
                // ("ggs") bound to that namespace URI; unprefixed names would match nothing.
                System.Xml.XmlNamespaceManager nameSpaceMgr = new System.Xml.XmlNamespaceManager(doc.NameTable);
                nameSpaceMgr.AddNamespace("ggs", "http://schemas.example/xml/");

                // The new elements are created in the same namespace as the template so they fit
                // with their siblings. Example: IDs 3 and 7 produce a UserIDs element holding two
                // UserID children, "3" and "7".
                System.Xml.XmlElement elementUserIDs = doc.CreateElement("UserIDs", "http://schemas.example/xml/");
                foreach (int id in obj.UserIDs)
                {
                    System.Xml.XmlElement elementUserID = doc.CreateElement("UserID", "http://schemas.example/xml/");
                    elementUserID.InnerXml = id.ToString();
                    elementUserIDs.AppendChild(elementUserID);
                }

                // The ID list is attached under Template/Object/ObjectData below the document
                // root, found through the prefixed XPath.
                System.Xml.XmlNode objectDataNode = doc.DocumentElement.SelectSingleNode("ggs:Template/ggs:Object/ggs:ObjectData", nameSpaceMgr);
                objectDataNode.AppendChild(elementUserIDs);

                using (System.IO.MemoryStream s = new System.IO.MemoryStream())
                {
                    System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                    settings.Indent = true;
                    // UTF8Encoding(false) writes no byte-order mark, so the text read back has no
                    // leading BOM character.
                    settings.Encoding = new System.Text.UTF8Encoding(false);
                    // The writer must be disposed, which flushes it, before the stream is read;
                    // reading inside this block could miss buffered output.
                    using (System.Xml.XmlWriter writer = System.Xml.XmlTextWriter.Create(s, settings))
                    {
                        doc.WriteTo(writer);
                    }
                    // The stream is rewound to the start, since writing left its position at the
                    // end and ReadToEnd would otherwise return an empty string.
                    s.Position = 0;
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(s))
                    {
                        strObjectData = reader.ReadToEnd();
                    }
                }
            }

            // Returns either the untouched template string or the re-serialized, indented document
            // that includes UserIDs.
            return strObjectData;
        }

        /// <summary>
        /// Role tags get a small XML document of their own rather than the template, holding Name,
        /// Description and AutoAllowNewItems under a RoleTagWriter root.
        /// </summary>
        private string m_GetRoleObjectData(RoleTagWriter roleTag)
        {
            using (System.IO.MemoryStream s = new System.IO.MemoryStream())
            {
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = new System.Text.UTF8Encoding(false);
                using (System.Xml.XmlWriter writer = System.Xml.XmlTextWriter.Create(s, settings))
                {
                    // The elements are written in a fixed order, Name, Description then
                    // AutoAllowNewItems, inside one root element.
                    writer.WriteStartElement("RoleTagWriter");
                    writer.WriteElementString("Name", roleTag.Name);
                    writer.WriteElementString("Description", roleTag.Description);
                    writer.WriteElementString("AutoAllowNewItems", roleTag.AutoAllowNewItems.ToString());
                    writer.WriteEndElement();
                }
                // The writer block has closed, so the stream is complete; it is rewound before
                // reading it back as a string.
                s.Position = 0;
                using (System.IO.StreamReader reader = new System.IO.StreamReader(s))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }


    /// <summary>
    /// DeviceMapper type handler.
    /// </summary>
    [LoadableAttribute(
        Description="DeviceMapper type handler.",
        Installable=true
    )]
    public class MessageFieldDictionaryHandler : UserActionEventHandlerBase
    {
        /// <summary>
        /// MessageFieldDictionary and DeviceDefinitionMapper events are both subscribed, and both
        /// are logged under "DeviceMappers".
        /// </summary>
        public override void Register(Privitix.ObjectEvent.ObjectEventManager em)
        {
            em.Subscribe(EventPublisher.All, typeof(MessageFieldDictionary), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(MessageFieldDictionary), Listener.All, GetType(), "Removing");
            em.Subscribe(EventPublisher.All, typeof(DeviceDefinitionMapper), Listener.All, GetType(), "Update");
            em.Subscribe(EventPublisher.All, typeof(DeviceDefinitionMapper), Listener.All, GetType(), "Removing");
        }

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            // The sender is read through the MessageFieldDictionary type for both subscribed
            // types, using its ID and Name for messages.
            MessageFieldDictionary mapper = (MessageFieldDictionary)sender;

            writer.Category = "DeviceMappers";

            if (String.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                object[] param = (object[])arg;

                Guid guid = (Guid)param[0];
                bool added = (bool)param[1];

                // Same {Guid, added} update protocol as the other handlers.
                if (added)
                {
                    writer.Message = String.Format("Added Device Mapper '{1}' ({0}).", mapper.ID, mapper.Name);
                }
                else if (guid == Guid.Empty)
                {
                    writer.Message = String.Format("Updated Device Mapper '{1}' ({0}).", mapper.ID, mapper.Name);
                }
                else
                {
                    //
                    // Update. To use old object to log into UserActions
                    //
                    writer.LoadByGuid(guid);
                    writer.Confirmed = true;
                }
            }
            else if (String.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Removal stores the Guid and an unconfirmed message.
                Guid guid = (Guid)arg;

                writer.Guid = guid;
                writer.Message = String.Format("Removed Device Mapper '{1}' ({0}).", mapper.ID, mapper.Name);
                writer.Confirmed = false;
            }
        }
    }

    /// <summary>
    /// Session handler.
    /// </summary>
    [LoadableAttribute(
        Description="Session handler.",
        Installable=true
    )]
    public class SessionHandler : UserActionEventHandlerBase
    {
        public override void Register(Privitix.ObjectEvent.ObjectEventManager em)
        {
            // Only "Login" is subscribed, so a session produces no other log entries through this
            // handler.
            em.Subscribe(EventPublisher.All, typeof(Session), Listener.All, GetType(), "Login");
        }

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            // The session is cast directly, which assumes only Session publishers reach this
            // method.
            Session session = (Session)sender;

            writer.Category = "Authentication";

            if (String.Compare(strOperation, "Login", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // The message pairs the session's UserID with the username read through
                // session.User, so that User must be set when the login is published.
                writer.Message = String.Format("Login '{1}' ({0}).", session.UserID, session.User.Username);
            }
        }
    }
}
