/*
 * Message-provider-specific settings loaded through their own DAO by namespace name and provider
 * ID; MessageProvider.GetProviderSettings creates one and loads it this way.
 */
using Privitix.Configuration;
using Privitix.Message.DAO;

namespace Privitix.Message
{
    public class MessageProviderSettings : Privitix.Directory.Settings
    {
	    public MessageProviderSettings() 
        {
            SetDaoObject(MessageDAOFactory.GetDAOFactory().GetMessageProviderSettingsDAO());
        }

        public virtual void LoadByNamespaceAndProviderID(string strNamespace, int iProviderId)
        {
            m_DAO.LoadByNamespaceAndProviderID(strNamespace, iProviderId);
        }

        private MessageProviderSettingsDAOSQL m_DAO
        {
            get
            {
                return (MessageProviderSettingsDAOSQL)DaoBaseObject;
            }
        }
    }
}
