using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Collections;
using Privitix.Directory.DAO;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea;
using NLog;
using Privitix.Serialization;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.DAO;

#if !NO_ICONBAG
#endif

namespace WelmeRel.Online.Directory
{
    [SerializeAttribute("Result_Users")]
    public class GateUserSearch : BOSearch
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region attributes

        private GateUserSearchDAOSQL m_searchDAO
        {
            get { return ((GateUserSearchDAOSQL)(DaoBaseObject)); }
        }

        #endregion

        #region construction/destruction

        public GateUserSearch()
        {
            GateDAOFactory daoFactory = GateDAOFactory.GetDAOFactory();

            SetDaoObject(daoFactory.GetGateUserSearchDAO());
        }

        #endregion

        #region properties


        [SerializeAttribute("users")]
        public IEnumerable<GateUserBag> GateUserStructs
        {
            get { return m_searchDAO.GateUserStructs; }
        }

        #endregion

        #region methods

        public virtual FRPOS[] ToFRPOS()
        {
            return m_searchDAO.ToFRPOS();
        }

        public virtual string[] ToUsernameArray()
        {
            return m_searchDAO.ToUsernameArray();
        }

        public virtual GateUserBag[] ToGateUserStruct()
        {
            return m_searchDAO.ToGateUserStructArray();
        }

        public void LoadGroupUsers(int iGroupID, string[] arrRights)
        {
            m_searchDAO.LoadGateUsers(iGroupID, arrRights);
        }

        public void LoadGateUsersByApplication(int iApplicationId, int iStart, int iStop)
        {
            m_searchDAO.LoadGateUsersByApplication(iApplicationId, iStart, iStop);
        }

        public void LoadGateUsersByApplication(int iApplicationId)
        {
            m_searchDAO.LoadGateUsersByApplication(iApplicationId);
        }

        public virtual void FetchGateUsersByGroup(int iGroupId)
        {
            m_searchDAO.LoadGateUsersByGroup(iGroupId);
        }

        public virtual void FetchGateUsersByGroupNameAndApplication(string strGroupName, int iAppId, int iStart, int iStop, bool bFilterProspectsAndPending)
        {
            m_searchDAO.FetchGateUsersByGroupNameAndApplication(strGroupName, iAppId, iStart, iStop, DateTime.MinValue, bFilterProspectsAndPending);
        }

        public virtual void FetchGateUsersByGroupNameAndApplication(string strGroupName, int iAppId, int iStart, int iStop, DateTime sinceDateTime, bool bFilterProspectsAndPending)
        {
            m_searchDAO.FetchGateUsersByGroupNameAndApplication(strGroupName, iAppId, iStart, iStop, sinceDateTime, bFilterProspectsAndPending);
        }

        public virtual void SearchGateUsersByUsernameOrEmailAndApplication(string strSearchStringUsername, int iApplicationId)
        {
            m_searchDAO.SearchGateUsersByUsernameOrEmailAndApplication(strSearchStringUsername, iApplicationId);
        }

        public virtual void SearchGateUsersByUsernameAndApplication(string strSearchStringUsername, int iApplicationId)
        {
            m_searchDAO.SearchGateUsersByUsernameAndApplication(strSearchStringUsername, iApplicationId);
        }


        public virtual void SearchGateUserByUsernameOrEmailAndApplicationExactMatch(string strSearchString, int iApplicationId)
        {
            m_searchDAO.SearchGateUserByUsernameOrEmailAndApplicationExactMatch(strSearchString, iApplicationId);
        }

        public virtual void SearchGateUsersByUsername(string strSearchString)
        {
            m_searchDAO.SearchGateUsersByUsername(strSearchString);
        }

        public virtual void SearchGateUsers(string strSearchUsername, string strSearchEmail, string strSearchName, string strSearchSurname, int iAppId)
        {

            m_searchDAO.SearchGateUsers(strSearchUsername, strSearchEmail, strSearchName, strSearchSurname, iAppId);

        }
        public virtual void FetchGateUsersByRangeAndGroup(int iStart, int iStop, int iGroupID)
        {
            m_searchDAO.LoadGateUsersByRangeAndGroup(iStart, iStop, iGroupID);
        }

        public void FetchGateUserByPublicGroupAndApplication(int iGroupId, int iApplicationId)
        {
            m_searchDAO.LoadGateUserByPublicGroupAndApplication(iGroupId, iApplicationId);
        }

        public void FetchGateUserByGroupAndApplication(int iGroupId, int iApplicationId)
        {
            m_searchDAO.LoadGateUserByGroupAndApplication(iGroupId, iApplicationId);
        }

        public void FetchGateUsersByRangeTimeSpanAndGroup(int iStart, int iStop, int iTimeSpan, int iGroupID)
        {
            m_searchDAO.LoadGateUserByRangeTimeSpanAndGroup(iStart, iStop, iTimeSpan, iGroupID);
        }

        /// <summary>
        /// Checks if the gateuser is in the current application.
        /// </summary>
        public virtual bool IsInApplication(int iUserID, int iApplicationID)
        {
            bool bRet = false;
            bRet = m_searchDAO.IsInApplication(iUserID, iApplicationID);
            return bRet;
        }

        #endregion
    }

    [SerializeAttribute]
    public struct GateUserStaticBag
    {
        private static readonly GateUserStaticBag _empty = new GateUserStaticBag();
        public static GateUserStaticBag Empty
        {
            get { return _empty; }
        }

        public GateUserStaticBag(
            int iID,
            string strUsername,
            string strName,
            string strSurname,
            string strDescription,
            string strEmail,
            string strPhoneNumber,
            IEnumerable<DeviceBag> devices,
            int iUserTemplateID,
            GateUserIconBag iconBag,
            IDictionary<string, string> dctCustomFields,
            string strDriverID,
            int iOriginalAppID
            )
            : this()
        {
            ID = iID;
            Username = strUsername;
            Name = strName;
            Surname = strSurname;
            Description = strDescription;
            Email = strEmail;
            PhoneNumber = strPhoneNumber;
            Devices = new List<DeviceBag>(devices);
            UserTemplateID = iUserTemplateID;
            Icon = iconBag;
            CustomFieldsValue = new Dictionary<string, string>(dctCustomFields ?? new Dictionary<string, string>());
            DriverID = strDriverID;
            OriginalApplicationID = iOriginalAppID;
        }

        [SerializeAttribute("id")]
        public int ID { get; private set; }

        [SerializeAttribute]
        public string Username { get; private set; }

        [SerializeAttribute]
        public string Name { get; private set; }

        [SerializeAttribute]
        public string Surname { get; private set; }

        [SerializeAttribute]
        public string Description { get; private set; }

        [SerializeAttribute]
        public string Email { get; private set; }

        [SerializeAttribute]
        public string PhoneNumber { get; private set; }

        [SerializeAttribute]
        public List<DeviceBag> Devices { get; private set; }

        [SerializeAttribute]
        public int UserTemplateID { get; private set; }

        [SerializeAttribute]
        public GateUserIconBag Icon { get; private set; }

        [SerializeAttribute]
        public Dictionary<string, string> CustomFieldsValue { get; private set; }

        [SerializeAttribute]
        public string DriverID { get; private set; }

        [SerializeAttribute]

        public int OriginalApplicationID { get; private set; }

        public GateUserStaticBag UpdateCustomField(string name, string value)
        {
            var dct = new Dictionary<string, string>(CustomFieldsValue);
            if (String.IsNullOrEmpty(value))
            {
                dct.Remove(name);
            }
            else
            {
                dct[name] = value;
            }
            return new GateUserStaticBag(ID, Username, Name, Surname, Description, Email, PhoneNumber, Devices, UserTemplateID, Icon, dct, DriverID, OriginalApplicationID);
        }
    }
}
