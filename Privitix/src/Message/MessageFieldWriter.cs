using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Message.DAO;




namespace Privitix.Message
{
    /// <summary>
    /// Collects message fields and writes them all in one transaction.
    /// </summary>
    public class MessageFieldWriter : BOList
    {
        /// <summary>
        /// List with the fields to save
        /// </summary>
        private List<MessageFieldWraperWriter> lstMessageFieldWW = new List<MessageFieldWraperWriter>();

        public MessageFieldWriter()
        {
            SetDaoObject(MessageDAOFactory.GetDAOFactory().GetMessageFieldWriterDAO());
        }

        /// <summary>
        /// Adds the message field to the list of fields to save in the database.
        /// </summary>
        /// 
        /// <param name="msgField">Message Field to be added</param>
        public void Add(MessageField msgField)
        {
            bool bAddField = true;

            /// Check if there already exists a message field with the same name
            MessageField? msgFieldSaved = MessageFieldReader.GetReader().FindMessageField(msgField.Name, MessageNamespace.GetMessageNamespace(msgField.NamespaceId));

            if (msgFieldSaved != null)
            {
                /// Use the saved message field if the FieldType is the same,
                /// otherwise the message field is not added.
                if(msgFieldSaved.Value.FieldType == msgField.FieldType)
                {
                    msgField = msgFieldSaved.Value;
                }
                else
                {
                    bAddField = false;
                }
            }

            if (bAddField == true)
            {
                MessageFieldWraperWriter item = new MessageFieldWraperWriter(msgField);
                // Names are compared case-sensitively; a second field with the same name and
                // namespace is ignored.
                if (!lstMessageFieldWW.Exists(delegate(MessageFieldWraperWriter mfCheck) { return ((mfCheck.Name == msgField.Name) && (mfCheck.NamespaceId == msgField.NamespaceId)); }))
                    lstMessageFieldWW.Add(item);
            }
        }

        protected override Type GetItemType()
        {
            return typeof(MessageField);
        }

        protected virtual MessageFieldWriterDAOSQL DAO
        {
            get
            {
                return (MessageFieldWriterDAOSQL)DaoBaseObject;
            }
        }
        /// <summary>
        /// Update to the database.
        /// </summary>
        
        public override void Update()
        {
            using (AutoTransaction atran = new AutoTransaction())
            {
                foreach (MessageFieldWraperWriter msgFieldWW in lstMessageFieldWW)
                {
                    msgFieldWW.Update();
                }

                // The list is cleared only if every update succeeded; an exception leaves it for a
                // retry.
                lstMessageFieldWW.Clear();

                atran.Commit();
            }

            // The shared cache is reset after commit so later lookups see the new fields.
            MessageFieldReader.GetReader().Reset();
        }
    }
}
