/*
 * Loads message templates by ID or by notifier ID through the template reader DAO from
 * GateDAOFactory, which is set once in the constructor. Each lookup returns whatever the DAO
 * returns.
 */
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message
{
	public class MessageTemplateReader : BOReaderBase
	{
		public MessageTemplateReader()
		{
			DaoBaseObject = (DAOReaderBase)GateDAOFactory.GetDAOFactory().GetMessageTemplateReaderDAO();
		}
		private MessageTemplateReaderDAOSQL DAO
		{
			get 
			{
				return (MessageTemplateReaderDAOSQL)DaoBaseObject;
			}
		}
		public MessageTemplate GetByNotifierID(int iNotifierID)
		{
			return DAO.GetByNotifierID(iNotifierID);
		}

		public MessageTemplate GetByID(int iID)
		{
			return DAO.GetByID(iID);
		}
	}
}
