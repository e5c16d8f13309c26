using Privitix.DAO;
using Privitix.Message;
using Privitix.Message.DAO;
using WelmeRel.Online.Directory.Sms;
using Privitix.Directory;
using Privitix.Directory.DAO;
using System.Data.Common;

namespace WelmeRel.Online.Directory.Sms.DAO
{
    /// <summary>
    /// Defines basic data required by an SmsProxy
    /// </summary>   
    public abstract class SmsProxyDAOSQL : DAOItem
    {
        /// <summary>
        /// Every accessor reads and writes this table by name.
        /// </summary>
        private const string TABLE_NAME = "sms_proxy";

        /// <summary>
        /// Instantiates a new SmsProxyDAOSQL
        /// </summary>
        public SmsProxyDAOSQL()
            : base(TABLE_NAME)
        { }

        #region accessors

        /// <summary>
        /// The user ID of the owner of the SMS Proxy
        /// </summary>
        public int OwnerID
        {
            // Filters use string concatenation. That is safe only because the parameter is an int.
            get { return GetInteger(TABLE_NAME, "owner_id"); }
            set { SetInteger(TABLE_NAME, "owner_id", value); }
        }

        /// <summary>
        /// The msisdn of the SMS Proxy
        /// </summary>
        public MSISDN MSISDN
        {
            // Reading the number parses the phone_number string. Writing it calls ToString, so a
            // null value throws.
            get { return MSISDN.Parse(GetString(TABLE_NAME, "phone_number")); }
            set { SetString(TABLE_NAME, "phone_number", value.ToString()); }
        }

        /// <summary>
        /// Whether the SMS Proxy is enabled
        /// </summary>
        public bool Enabled
        {
            get { return GetBool(TABLE_NAME, "enabled"); }
            set { SetBool(TABLE_NAME, "enabled", value); }
        }
        #endregion //accessors

        /// <summary>
        /// Load an SMS proxy by its id
        /// </summary>
        /// <param name="iID">The unique id of the SMS proxy</param>
        public override void LoadByID(int iID)
        {
            // An empty result means no proxy has this ID, so NotFoundException is thrown rather
            // than leaving the object blank.
            Fill("SELECT * FROM sms_proxy WHERE sms_proxy_id = " + iID, TABLE_NAME);
            if (IsBaseEmpty)
                throw new NotFoundException("SMS Proxy not found");
        }

        /// <summary>
        /// Load an SMS proxy by the id of its owner
        /// </summary>
        /// <param name="iUserID">The user id of the owner</param>
        public virtual void LoadByOwnerID(int iUserID)
        {
            // If several proxies share an owner, all of them are filled, with no ordering.
            Fill("SELECT * FROM sms_proxy WHERE owner_id = " + iUserID);
            if (IsBaseEmpty)
                throw new NotFoundException("SMS proxy not found with owner ID " + iUserID);
        }

        /// <summary>
        /// Load gate site SMS proxy
        /// </summary>
        public abstract void LoadSiteProxy();
    }

    /// <summary>
    ///  DAO Class for generic Microsoft SQL Server.
    /// </summary>
    public class SmsProxyDAOMSSQL : SmsProxyDAOSQL
    {
        /// <summary>
        /// Initilaizes a new instance of SmsProxyDAOMSSQL
        /// </summary>
        public SmsProxyDAOMSSQL()
            : base()
        { }

        /// <summary>
        /// Load gate site SMS proxy
        /// </summary>
        public override void LoadSiteProxy()
        {
            //may never be more than one site sms proxy
            Fill("SELECT TOP 1 * FROM sms_proxy");
            // Without ORDER BY, TOP 1 picks an arbitrary row if the table ever holds more than
            // one.
            if (IsBaseEmpty)
                throw new NotFoundException("Default site SMS proxy not found");
        }
    }

    #region SmsProxyDAOMySQL

    /// <summary>
    ///  DAO Class for MySQL.
    /// </summary>
    public class SmsProxyDAOMySQL : SmsProxyDAOSQL
    {
        /// <summary>
        /// Initilaizes a new instance of SmsProxyDAOMySQL
        /// </summary>
        public SmsProxyDAOMySQL()
            : base()
        { }

        /// <summary>
        /// Load gate site SMS proxy
        /// </summary>
        public override void LoadSiteProxy()
        {
            //may never be more than one site sms proxy
            Fill("SELECT * FROM sms_proxy LIMIT 0,1");

            // LIMIT 0,1 means offset 0 and count 1, the MySQL form of TOP 1. It likewise picks an
            // arbitrary row if there are several.
            if (IsBaseEmpty)
                throw new NotFoundException("Default site SMS proxy not found");
        }
    }
    #endregion
}
