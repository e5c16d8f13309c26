using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Event.DAO;
using Privitix.DAO;
using Privitix.Templating;
using Privitix.Text;
namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Provides a base class to the MessageMatches- and MessageContains-expressions
    /// </summary>
	public abstract class MessageEventExpression : EventExpression
	{
		#region Private Fields
		/// <summary>
		/// Specifies the message field for the current expression. If this field is null, the logic represented by the expression is determined by a special rule
		/// </summary>
		private MessageField? m_messageField;
		/// <summary>
		/// Set on the first read of MessageField so a lookup that finds nothing (null) is not
		/// repeated; changing MessageFieldID afterwards does not reset it, so the cached field can
		/// go stale.
		/// </summary>
		private bool m_bMessageFieldLoaded = false;
		#endregion 

		#region Constructors
		/// <summary>
		/// Creates an instance of <see cref="MessageEventExpression"/>
		/// </summary>
		public MessageEventExpression()
		{
		}
        #endregion

        #region Public Properties
		/// <summary>
		/// Gets or sets the id of the field that the expression should operate on. Corresponds to a specific column in the <see cref="Table.MessageTable"/> table
		/// </summary>
        public int MessageFieldID
        {
            get
            {
                // Stored on the DAO object, not in this class, so the value is what gets
                // persisted.
                return DAOMessage.MessageFieldID;
            }

            set
            {
                DAOMessage.MessageFieldID = value;
            }
        }

		/// <summary>
		/// Specifies the message field for the current expression. If this field is null, the logic represented by the expression is determined by a special rule
		/// </summary>
		public MessageField? MessageField
		{
			get
			{
				if(false == m_bMessageFieldLoaded)
				{
					// Runs once per instance; a null result is cached too, because the flag is set
					// regardless.
					m_messageField = MessageFieldReader.GetReader().FindMessageField(MessageFieldID);
					m_bMessageFieldLoaded = true;
				}

				return m_messageField;
			}

		}

		/// <summary>
		/// Gets or sets <see cref="RelationalOperator"/> used by the event expression. Used when the current event expression operates on <see cref="Table.MessageTable"/>
		/// </summary>
        public virtual RelationalOperator RelationalOperator
        {
            get
            {
                return DAOMessage.RelationalOperator;
            }

            set
            {
                DAOMessage.RelationalOperator = value;
            }
        }

	    public override List<TemplateVariable> SupportedVariables
		{
			get
            {
				// Without a message field (none found for MessageFieldID) there is no variable.
				if (!MessageField.HasValue)
					return new List<TemplateVariable>();
				return new List<TemplateVariable>(new TemplateVariable[] {new TemplateVariable(MessageField.Value.NameLocaleKey, null, MessageField.Value.FieldType, MessageField.Value.Description, MessageField.Value.LocaleKey)});
            }
        }
        #endregion

        #region Protected Properties
        /// <summary>
        /// Gets a reference to the underlying DAO object. 
        /// </summary>
        protected virtual MessageExpressionDAOSQL DAOMessage
        {
            get
            {
                // A direct cast, so a subclass whose DaoBaseObject is not a
                // MessageExpressionDAOSQL throws InvalidCastException here.
                return (MessageExpressionDAOSQL)DaoBaseObject;
            }
        }
        #endregion

		#region Public Methods
		/// <summary>
		/// Exports the class and its children to XML
		/// </summary>
		/// <param name="writer">Where to export the object</param>
		/// <param name="context">Context in which the object is being exported</param>
		public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, TemplateExportContext context)
		{
			base.ExportObjectDataXML (writer, context);

			writer.WriteStartElement("MessageField");
			// IDs of zero or less mean no field; the element is then written empty, and import
			// treats that as "keep the current field".
			if (MessageFieldID > 0)
			{
				// Looked up fresh rather than through the cached MessageField property, so the
				// export reflects the current MessageFieldID.
				MessageField? messageField = MessageFieldReader.GetReader().FindMessageField(MessageFieldID);
				if (messageField.HasValue)
				{
					MessageNamespace messageNamespace = MessageNamespace.GetMessageNamespace(messageField.Value.NamespaceId);

					// The numeric ID is not exported, since IDs can differ between installations;
					// name plus namespace are resolved again on import.
					writer.WriteValue("MessageFieldIDRef", messageField.Value.Name); // lookup message field by name in destination Gate
					writer.WriteValue("MessageNamespace", messageNamespace.Name); // Need to know where to search
				}
			}
			writer.WriteEndElement();
			
			// Written outside the MessageField element, so import reads it from the parent node.
			writer.WriteValue("RelationalOperator", RelationalOperator);
		}

		/// <summary>
		/// Reverses ExportObjectDataXML: the field is resolved by name within its namespace.
		/// </summary>
		public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, TemplateImportContext context)
		{
			base.ImportObjectDataXML (node, context);

			TemplateXmlNode fieldNode = node.SelectSingleNode("ggs:MessageField");
			// An empty MessageField element means no field was exported; the ID is then left
			// unchanged.
			if(fieldNode.Node.HasChildNodes)
			{
				string fieldName = fieldNode.ReadValue<string>("MessageFieldIDRef");
				string fieldNamespace = fieldNode.ReadValue<string>("MessageNamespace");

				MessageField? messageField = MessageFieldReader.GetReader().FindMessageField(fieldName, MessageNamespace.GetMessageNamespace(fieldNamespace));
				// Fails the whole import instead of keeping an expression that points at a missing
				// field.
				if(!messageField.HasValue)
					throw new Exception(string.Format("Could not find message field '{0}'.'{1}'", fieldNamespace, fieldName));

				MessageFieldID = messageField.Value.ID;
			}

			// Read from the parent node, matching where export writes it, with or without a field.
			RelationalOperator = node.ReadValue<RelationalOperator>("RelationalOperator");
		}
        #endregion
    }
}
