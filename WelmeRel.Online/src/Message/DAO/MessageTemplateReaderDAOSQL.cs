/*
 * Reads one message template, looked up by notifier or by template ID. Each public method stores
 * its query in m_strSQL, GetSqlCommand hands that query to the base reader, and
 * ExecuteToMessageTemplate turns the first row into a MessageTemplate or returns null.
 */
namespace WelmeRel.Online.Message.DAO
{
	using System.Data;
	using Privitix.DAO;

	public abstract class MessageTemplateReaderDAOSQL : DAOReaderBase
	{
        /// <summary>
        /// Overwritten by each query method just before Execute, which reads it through
        /// GetSqlCommand.
        /// </summary>
        private string m_strSQL = null;

	
		protected MessageTemplateReaderDAOSQL()
		{
		}

		public virtual MessageTemplate GetByNotifierID(int iNotifierID)
		{
			// Returns null when the notifier has no template, unlike GetByID, which throws.
			m_strSQL = "SELECT message_template_id, notifier_id, template_text from message_template WHERE notifier_id = " +iNotifierID;
			return ExecuteToMessageTemplate();
		}

		public virtual MessageTemplate GetByID(int iID)
		{
			m_strSQL = "SELECT message_template_id, notifier_id, template_text from message_template WHERE message_template_id = " + iID;
			MessageTemplate msgTemplate = ExecuteToMessageTemplate();
			// A missing row becomes a NotFoundException naming the requested ID.
			if(msgTemplate == null)
			{
				throw new NotFoundException("MessageTemplate having message_template_id " + iID +
					" was not found");
			}
			return msgTemplate;
		}

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		private MessageTemplate ExecuteToMessageTemplate()
		{
			MessageTemplate msgTemplateOutput = null; 

			// Only the first row is converted, and the break ignores any further rows; with no
			// rows the result stays null.
			foreach (IDataReader msgReader in Execute())
			{
				int id = GetInteger("message_template_id");
				int iNotifierId = GetInteger("notifier_id");
				string strTempl = GetString("template_text");

				msgTemplateOutput = new MessageTemplate(id, iNotifierId, strTempl);

				break;
			}

			return msgTemplateOutput;
		}
	}
}
