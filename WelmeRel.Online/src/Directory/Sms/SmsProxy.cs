using System;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Directory;
using String = System.String;
using WelmeRel.Online.Directory.Sms.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Directory.Sms
{
    /// <summary>
    /// An SmsProxy contains the information required by WelmeRel Online's internals
    /// in order to send Sms messages to cellphones in the field using the Sms
    /// Provider installed.  The SmsProxy also works as an owner for users
    /// that have their own SmsProxy
    /// <i>user</i> and the provider is used for routing.
    /// </summary>
    /// <example>
    /// Load an SmsProxy by the Server user id, The sms proxy dictates which
    /// provider is used by the server to send messages to and from an SmsPhone.
    /// In the example below an SmsProxy is loaded and by the caller used to
    /// create an <see cref="SmsProxyQueue"/>
    /// <code>
    /// //Load the SmsProxy. Will throw NotFoundException if the provider
    /// //cannot be found
    /// proxy.LoadSiteProxy();
    /// </code>
    /// </example>
    [Serialize]
    [Obsolete("Use ProxyMessageProvider. For tests you can use Utilities.SetUpSmsProxyProvider()")]
    public class SmsProxy : BOItem
    {
        /// <summary>
        /// Cache for Owner, filled on first access.
        /// </summary>
        private User m_user;

        /// <summary>
        /// Instantiates a new SmsProxy
        /// </summary>
        public SmsProxy() :
            base()
        {
            // The factory decides the concrete DAO. The DAO property casts it to SmsProxyDAOSQL.
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetSmsProxyDAO());
        }

        /// <summary>
        /// Loads the SmsProxy associated with the given User
        /// with the user's id
        /// </summary>
        /// <param name="iUserID"></param>
        /// <returns></returns>
        public void LoadByOwnerID(int iUserID)
        {
            // Throws NotFoundException when the owner has no proxy.
            DAO.LoadByOwnerID(iUserID);
        }

        /// <summary>
        /// Loads the SmsProxy used by the Slave master
        /// </summary>
        /// <returns></returns>
        public void LoadSiteProxy()
        {
            // Loads the first row of sms_proxy and throws NotFoundException when the table is
            // empty.
            DAO.LoadSiteProxy();
        }

        ///<summary>
        ///Id for the <see cref="User"/> object that should be the owner
        ///of the Proxy profile.
        ///</summary>
        public int OwnerID
        {
            get { return DAO.OwnerID; }
            set { DAO.OwnerID = value; }
        }

        /// <summary>
        /// Gets or sets the owner of the proxy
        /// </summary>
        [Serialize]
        public User Owner
        {
            get
            {
                // Loaded once and then cached. Changing OwnerID afterwards does not refresh Owner.
                if (m_user == null)
                {
                    m_user = new User();
                    // Loads using OwnerID, so the proxy itself must be loaded first.
                    m_user.LoadByID(OwnerID);
                }

                return m_user;
            }
        }

        /// <summary>
        /// The msisdn used for sending messages and as e.g. a from address
        /// </summary>
        [Serialize(Name = "msisdn")]
        public MSISDN MSISDN
        {
            // Parsed from and stored as the phone_number string column.
            get { return DAO.MSISDN; }
            set { DAO.MSISDN = value; }
        }
        
        /// <summary>
        /// Use to verify even if a provider can be found in loads.
        /// Enabled is set if the smsp for instace is a siteprovider or
        /// an ownwer provider
        /// </summary>
        [Serialize]
        public bool Enabled
        {
            get { return DAO.Enabled; }
            set { DAO.Enabled = value; }
        }


        #region internals
        /// <summary>
        /// Get the DAO object in a typesafe way
        /// </summary>
        protected virtual SmsProxyDAOSQL DAO
        {
            get { return (SmsProxyDAOSQL)DaoBaseObject; }
        }

        /// <summary>
        /// Write members.
        /// </summary>
        /// <returns>Written members</returns>
        public override string ToString()
        {
            // Reads MSISDN, so calling this on an unloaded proxy goes through MSISDN.Parse of an
            // unset column.
            return "SmsProxy MSISDN: " + MSISDN;
        }
        #endregion
    }
}
