using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea.Command;
using Privitix.Templating;

using WelmeRel.Online.Link.DAO;
using WelmeRel.Online.Directory.Command;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Online.Link
{
    /// <summary>
    /// Use this class to manage a link namespace in the database.
    /// </summary>
    public class LinkNamespaceWriter : BOItem, ITemplate
    {
        // Small hack to ensure that the message field is removed even though
        // the reader can't access the owner application of the namespace when
        // BOItem.Remove is called.
        private int m_iMessageFieldIDToRemove;
        private string m_strNameRemoved;

        public LinkNamespaceWriter()
        {
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetLinkNamespaceWriterDAO());
        }

        protected virtual LinkNamespaceWriterDAOSQL DAO
        {
            get
            {
                return (LinkNamespaceWriterDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Loads data via primary key.
        /// </summary>
        /// <param name="iApplicationID">The owner.</param>
        /// <param name="iID">The link namespace to load.</param>
        public void LoadByApplicationAndID(int iApplicationID, int iID)
        {
            DAO.LoadByApplicationAndID(iApplicationID, iID);
        }

        /// <summary>
        /// Loads data via primary key.
        /// </summary>
        /// <param name="iApplicationID">The "owner". Link namespaces might be crosspart(applications will be able to link to each other)</param>
        /// <param name="strName">The link namespace to load.</param>
        public void LoadByApplicationAndName(int iApplicationID, string strName)
        {
            DAO.LoadByApplicationAndName(iApplicationID, strName);
        }

        /// <summary>
        /// The name is an identifier for the namespace and will be used when communicating.
        /// </summary>
        public string Name
        {
            get
            {
                return DAO.Name; 
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new Exception("Link namespace name cannot be empty.");
                DAO.Name = value;
            }
        }

        /// <summary>
        /// A link namespace is owned by an application.
        /// </summary>
        public int ApplicationID
        {
            get
            {
                return DAO.ApplicationID;
            }

            set
            {
                DAO.ApplicationID = value;
            }
        }

        /// <summary>
        /// When people log out, shall their links be removed.
        /// </summary>
        public bool AutoLogout
        {
            get
            {
                return DAO.AutoLogout;
            }
            set
            {
                DAO.AutoLogout = value;
            }
        }

        /// <summary>
        /// Name of field that will contain links that was set for this namespace.
        /// </summary>
        public int MessageFieldID
        {
            get
            {
                return DAO.MessageFieldID;
            }
            set
            {
                DAO.MessageFieldID = value;
            }
        }

        /// <summary>
        /// Mark BO for deletion.
        /// </summary>
        public override void Remove()
        {
            // Keep track of message field.
            m_iMessageFieldIDToRemove = DAO.MessageFieldID;
            // The message field is named from the namespace name, so the name is kept to count how
            // many namespaces still share that field when Update runs.
            m_strNameRemoved = DAO.Name;
            base.Remove();
        }

        /// <summary>
        /// Execute the DAO to write the BO to the database.
        /// </summary>
        public override void Update()
        {
            MessageFieldReader msgFieldReader = new MessageFieldReader();
            if (IsMarkedForRemoval)
            {
                // The row is deleted only by base.Update at the end, so this count still includes
                // the namespace being removed; 1 means no other namespace uses the field.
                int iCountUsage = new LinkNamespaceReader().GetByName(m_strNameRemoved).Count;
                if (iCountUsage == 1)
                {
                    // The message field is removed through a trusted server connection, and before
                    // the namespace row itself is deleted.
                    RemoveMessageFieldCmdBuilder cmd = new RemoveMessageFieldCmdBuilder(m_iMessageFieldIDToRemove);
                    WelmeRelClientTrust connTrust = new WelmeRelClientTrust();
                    connTrust.ConnectTrusted();
                    connTrust.CmdToServer(cmd);
                    connTrust.Disconnect();
                }
            }
            else
            {
                // If MessageFieldID == 0 it means that this is a new namespace which is
                // not correctly reflecting a default link namespace. Fix before writing.
                if (MessageFieldID == 0)
                {
                    // A namespace named X uses the field MSG_FIELD_PREFIX + X in the default
                    // message namespace, so namespaces of the same name share one field.
                    string strMSGFieldName = LinkNamespace.MSG_FIELD_PREFIX + Name;
                    MessageNamespace linksMSGNamespace = MessageNamespace.GetDefaultNamespace();
                    MessageField? findMSGField = msgFieldReader.FindMessageField(strMSGFieldName, linksMSGNamespace);
                    // Update namespace to reflect correctly.
                    // If the message field doesn't exist yet, create it and relink the message field id.
                    if (findMSGField != null)
                    {
                        MessageFieldID = findMSGField.Value.ID;
                    }
                    else
                    {
                        MessageFieldWriter msgFieldWriter = new MessageFieldWriter();
                        // MessageFieldID is still 0 here; the ID of the new field is looked up
                        // below once it has been written.
                        msgFieldWriter.Add(new MessageField(MessageFieldID, linksMSGNamespace.ID, strMSGFieldName, strMSGFieldName,
                            typeof(string), "none", strMSGFieldName, "links"));
                        msgFieldWriter.Update();
                    }
                }
                else
                {
                    // For an existing namespace the stored copy is loaded to reject a rename,
                    // since the message field is found by the name.
                    LinkNamespaceWriter test = new LinkNamespaceWriter();
                    test.LoadByApplicationAndID(ApplicationID, ID);
                    if (ID > 0 && test.Name != this.Name)
                        throw new ArgumentException("Renaming link namespaces is not allowed");
                }

                // Reload incase we created a new message field.
                if (MessageFieldID == 0)
                {
                    // The reader is reset before the second lookup so it can see the field created
                    // above. If the field is still not found, .Value throws
                    // InvalidOperationException.
                    msgFieldReader.Reset();
                    string strMSGFieldName = LinkNamespace.MSG_FIELD_PREFIX + Name;
                    MessageNamespace linksMSGNamespace = MessageNamespace.GetDefaultNamespace();
                    MessageFieldID = msgFieldReader.FindMessageField(strMSGFieldName, linksMSGNamespace).Value.ID;
                }
            }
            // Runs last, so the row is written only after MessageFieldID is set, and deleted only
            // after the message field removal.
            base.Update();
        }

        /// <summary>
        /// Convert the data in this writer item to a stand-alone object.
        /// </summary>
        public LinkNamespace ToBag()
        {
            return new LinkNamespace(ID, Name, ApplicationID, AutoLogout, MessageFieldID);
        }

        protected override int ParentObjectID
        {
            get { return ApplicationID; }
        }

        protected override string ParentObjectType
        {
            get { return DAO.GetApplicationType(); }
        }

        /// <summary>
        /// Only Name and AutoLogout are exported; the message field ID is filled in again by Update
        /// when it is 0.
        /// </summary>
        public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", Name);
            writer.WriteValue("AutoLogout", AutoLogout);
        }

        public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            // Loading by name first lets an import reuse an existing namespace of that name in the
            // target application; the fields are then set so a new one gets them too.
            this.LoadByApplicationAndName(context.ParentObjectID, node.ReadValue<string>("Name"));
            this.ApplicationID = context.ParentObjectID;
            this.Name = node.ReadValue<string>("Name");
            this.AutoLogout = node.ReadValue<bool>("AutoLogout");
        }
    }
}
