/*
 * Editable wrapper around one message field record: its properties read and write the single-field
 * writer DAO, and it takes part in template export and import and in object events. A constructor
 * copies values from a MessageField, first loading the existing row when the ID is positive so
 * that a later Update changes that row. The namespace name is resolved lazily and feeds both the
 * exported data and the template GUID. Import looks up an existing field by name and namespace
 * through a new MessageFieldReader. It reuses that field's row when the type matches and abandons
 * the import when it differs.
 */
using System;
using System.Collections.Generic;
using Privitix.Message.DAO;
using Privitix.Templating;
using Privitix.ObjectEvent;

namespace Privitix.Message
{
    public class MessageFieldWraperWriter : Privitix.DAO.BOItem,
        ITemplate, IPublisher
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplied by the two-argument constructor or loaded lazily by the MessageNamespace
        /// getter.
        /// </summary>
        private MessageNamespace m_mfNamespace;

        #region Contructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mf">MessageField object</param>
        /// <param name="mfNamespace">MessageNamespace object for current field</param>
        public MessageFieldWraperWriter(MessageField? mf, MessageNamespace mfNamespace) : this(mf)
        {
            // The chained this(mf) call runs first, so the namespace is stored only after the
            // field values have been copied.
            m_mfNamespace = mfNamespace;
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="mf">Message Field Object</param>
        public MessageFieldWraperWriter(MessageField? mf)
        {
            SetDaoObject(MessageDAOFactory.GetDAOFactory().GetSingleMessageFieldWriterDAO());
            if (mf.HasValue == true)
            {
                // The load must come before the assignments below, because it would otherwise
                // overwrite them. An ID of zero or less leaves the DAO describing a new record.
                if (mf.Value.ID > 0)
                {
                    LoadByID(mf.Value.ID);
                }
                Name = mf.Value.Name;
                NamespaceId = mf.Value.NamespaceId;
                UnitName = mf.Value.UnitName;
                LocaleKey = mf.Value.LocaleKey;
                Description = mf.Value.Description;
                Kind = mf.Value.Kind;
                FieldType = mf.Value.FieldType;
                NameLocaleKey = mf.Value.NameLocaleKey;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MessageFieldWraperWriter() : this(null) { }

        protected virtual MessageFieldWrapperWriterDAOSQL DAO
        {
            get
            {
                return (MessageFieldWrapperWriterDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Marked as deleted with cpecified ID
        /// </summary>
        /// <param name="iID">Message Field ID. Set via the unit test.</param>
        public void LoadMarkedDeletedByID(int iID)
        {
            DAO.LoadMarkedDeletedByID(iID);
        }
        #endregion

        #region Public properties

        #region BOItem overridden methods & properties
        /// <summary>
        /// Read from the DAO, so it reflects the row loaded by LoadByID or written by a save.
        /// </summary>
        public override int ID
        {
            get
            {
                return DAO.ID;
            }
        }
        #endregion
        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get
            {
                return DAO.Name;
            }

            set
            {
                DAO.Name = value;
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get
            {
                return DAO.Description;
            }

            set
            {
                DAO.Description = value;
            }
        }

        /// <summary>
        /// Namespace id
        /// </summary>
        public int NamespaceId
        {
            get
            {
                return DAO.NamespaceId;
            }

            set
            {
                DAO.NamespaceId = value;
            }
        }

        /// <summary>
        /// Message field type, System.Object for example
        /// </summary>
        public Type FieldType
        {
            get
            {
                return DAO.FieldType;
            }

            set
            {
                DAO.FieldType = value;
            }
        }

        /// <summary>
        /// Unit name, m/s for example.
        /// </summary>
       public string UnitName
        {
            get
            {
                return DAO.UnitName;
            }

            set
            {
                DAO.UnitName = value;
            }
        }

		public string LocaleKey
		{
			get
			{
				return DAO.LocaleKey;
			}
			set
			{
				DAO.LocaleKey = value;
			}
		}

		public string NameLocaleKey
		{
			get
			{
				return DAO.NameLocaleKey;
			}
			set
			{
				DAO.NameLocaleKey = value;
			}
		}

		/// <summary>
        /// Kind
        /// </summary>
        public string Kind
        {
            get
            {
                return DAO.Kind;
            }

            set
            {
                DAO.Kind = value;
            }
        }

        /// <summary>
        /// Write only property , Unit test
        /// </summary>
        public bool Deleted
        {
            set
            {
                DAO.Deleted = value;
            }
        }

        public string MessageNamespace
        {
            get
            {
                // Loaded once from NamespaceId and then kept, so changing NamespaceId afterwards
                // does not change the name returned here.
                if(m_mfNamespace == null)
                {
                    m_mfNamespace = new MessageNamespace();
                    m_mfNamespace.LoadByID(NamespaceId);
                }

                return m_mfNamespace.Name;
            }
        }

        /// <summary>
        /// Returns the BOType property to store in the database
        /// </summary>
        public string BOType
        {
            get
            {
                return DAOItem.BOType;
            }

            protected set
            {
                DAOItem.BOType = value;
            }
        }
        #endregion

        /// <summary>
        /// Both events are signalled before unsubscribing and before base.Remove, so subscribers
        /// still get the ID while the record exists. The removing event carries a new GUID for each
        /// call.
        /// </summary>
        public override void Remove()
        {
            Guid guidOperationSync = Guid.NewGuid();

            ObjectEventManager mgr = new ObjectEventManager();
            mgr.Signal(this, OBJECT_EVENT_OPERATION_REMOVING, guidOperationSync );
            mgr.Signal(this, OBJECT_EVENT_OPERATION_REMOVE, ID);
            mgr.UnsubscribeAll(this);

            base.Remove();
        }


        #region Templating Methods

        public void AddTemplate()
        {
            // BOType is set before Update so that the saved row records this type's full name.
            this.BOType = typeof(MessageFieldWraperWriter).FullName;
            Update();
            UpdateTemplate(false);
        }

        private static TemplateManager TemplateManager = new TemplateManager();

        /// <summary>
        /// Derives a fixed GUID from the base GUID and the field's identity, so the same field maps
        /// to the same template GUID every time. Fields in the WelmeRel namespace (ignoring case)
        /// use the name alone; others append the namespace, e.g. "hdop" in "nmea" gives
        /// "hdop.nmea".
        /// </summary>
        protected override Guid TemplateGuid
        {
            get
            {
                Guid guidBase = new Guid("{8C09A318-387E-46A7-82FF-BCE4A22BB68A}");

                if (String.Compare(MessageNamespace, "WelmeRel", StringComparison.InvariantCultureIgnoreCase) == 0)
                    return TemplateManager.CreateGuid(guidBase, this.Name);
                else
                    return TemplateManager.CreateGuid(guidBase, this.Name + "." + this.MessageNamespace);
            }
        }

        public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", this.Name);
            writer.WriteValue("Namespace", this.MessageNamespace);
            writer.WriteValue("UnitName", this.UnitName);
            writer.WriteValue("LocaleKey", this.LocaleKey);
            writer.WriteValue("Description", this.Description);
            writer.WriteValue("Kind", this.Kind);
            writer.WriteValue("FieldType", this.FieldType);
            writer.WriteValue("NameLocaleKey", this.NameLocaleKey);
        }

        public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            string strName = node.ReadValue<string>("Name", String.Empty);
            string strNamespace = node.ReadValue<string>("Namespace", String.Empty);
            Type fieldType = Type.GetType(node.ReadValue<string>("FieldType", String.Empty));

            // An import without a namespace is rejected; an empty name is not checked here.
            if (String.IsNullOrEmpty(strNamespace) )
            {
                throw new TemplateException("MessageField Namespace undefined");
            }

            // A new reader builds its own cache from the database rather than using the shared
            // singleton cache.
            MessageField? mf = new MessageFieldReader().FindMessageField(strName, strNamespace);

            if (mf != null)
            {
                // On a type clash the error is logged and the method returns, leaving this object
                // unchanged.
                if (fieldType != mf.Value.FieldType)
                {
                    /// This should not happen, if it does we can not map field names...
                    m_nlog.Error(String.Format("MessageField '{0}' already exists with a diferent type", strName));
                    return;
                }

                // Loads the existing row so that the assignments below update it instead of
                // creating a duplicate.
                LoadByID(mf.Value.ID);
            }

			this.Name = strName;
			this.FieldType = fieldType;
			this.UnitName = node.ReadValue<string>("UnitName", String.Empty);
			this.LocaleKey = node.ReadValue<string>("LocaleKey", String.Empty);
			this.Kind = node.ReadValue<string>("Kind", null);
			this.Description = node.ReadValue<string>("Description", String.Empty);
			// A missing NameLocaleKey keeps the existing field's value. Missing Kind becomes null,
			// and other missing values become empty strings.
			this.NameLocaleKey = node.ReadValue<string>("NameLocaleKey", mf != null ? mf.Value.NameLocaleKey : string.Empty);

            MessageNamespace msgNamespace = new MessageNamespace();
			// A fresh namespace object is used because namespaces from the static cache are
			// read-only and throw on LoadByName.
			msgNamespace.LoadByName(strNamespace);
            this.NamespaceId = msgNamespace.ID;

			// Clears the deleted flag so the imported field is saved as not deleted.
			this.Deleted = false;
        }
        #endregion
    }
}
