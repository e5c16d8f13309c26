using System;
using System.Collections.Generic;
using Privitix.Directory.DAO;
using Privitix.Directory.Security;

namespace Privitix.Directory
{
    /// <summary>
    /// Manages the application tags of an application and checks privileges on applications.
    /// A privilege read through <see cref="ApplicationTagReader"/> is granted per application tag,
    /// so a user holds it on an application when he holds it on any tag that covers the
    /// application.
    /// </summary>
    public class ApplicationTagManager
    {
        /// <summary>
        /// Whether the current session user holds the privilege on the application: on one of the
        /// Normal tags of the session application that tag it, or on the special tag that covers
        /// its BO type. The system user holds every privilege.
        /// </summary>
        public static bool CheckTaggedApplicationPrivilege(string strPrivilegeName, int iApplicationID, string strBOType)
        {
            Session session = Session.CurrentSession;
            if (session.User.Username == User.SYSTEM_USERNAME)
                return true;

            foreach (ApplicationTag tag in m_GetCoveringTags(session.ApplicationID, iApplicationID, strBOType))
            {
                if (session.CheckApplicationPrivilege(strPrivilegeName, tag.ID))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Throws an AuthorizationException unless CheckTaggedApplicationPrivilege holds.
        /// </summary>
        public static void AssertTaggedApplicationPrivilege(string strPrivilegeName, int iApplicationID, string strBOType)
        {
            if (!CheckTaggedApplicationPrivilege(strPrivilegeName, iApplicationID, strBOType))
            {
                Session session = Session.CurrentSession;
                string userAndApp = string.Format("{0}@{1}", session.User.Username, session.Application == null ? null : session.Application.Name);
                string exMessage = string.Format("You have insufficient rights to access application {0} using privilege {1} for {2}", iApplicationID, strPrivilegeName, userAndApp);
                throw new AuthorizationException(exMessage, AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
        }

        /// <summary>
        /// The tags of iTagApplicationID that cover the application: the Normal tags that name it
        /// and the special tag of its BO type.
        /// </summary>
        private static List<ApplicationTag> m_GetCoveringTags(int iTagApplicationID, int iApplicationID, string strBOType)
        {
            ApplicationTagReader reader = new ApplicationTagReader();
            List<ApplicationTag> lstTags = new List<ApplicationTag>(reader.DAO.GetByApplicationAndTaggedApplication(iTagApplicationID, iApplicationID));
            foreach (ApplicationTag tag in new List<ApplicationTag>(reader.GetSpecialAppTagsByApplication(iTagApplicationID)))
            {
                if (ApplicationTagReader.GetCoveredBOType(tag.ApplicationTagKind) == strBOType)
                    lstTags.Add(tag);
            }
            return lstTags;
        }

        /// <summary>
        /// Takes the application out of every application tag.
        /// </summary>
        public void RemoveTaggedApplication(int iApplicationID)
        {
            using (ApplicationTagWriterDAO dao = DirDAOFactory.GetDAOFactory().GetApplicationTagWriterDAO())
            {
                dao.RemoveTaggedApplication(iApplicationID);
            }
        }

        /// <summary>
        /// The tags that tag any of the applications; a tag comes once for each of them.
        /// </summary>
        public IEnumerable<ApplicationTag> GetByTaggedApplicationIDs(IEnumerable<int> arrApplicationIDs)
        {
            List<int> lstApplicationIDs = new List<int>(arrApplicationIDs);
            if (lstApplicationIDs.Count == 0)
                return new List<ApplicationTag>();
            return new ApplicationTagReader().DAO.GetByTaggedApplicationIDs(lstApplicationIDs);
        }

        /// <summary>
        /// The Normal tags of the application, the ones that can be edited and assigned.
        /// </summary>
        public ApplicationTag[] GetApplicationTags(int iApplicationID)
        {
            List<ApplicationTag> lstTags = new List<ApplicationTag>(new ApplicationTagReader().GetByApplication(iApplicationID));
            return lstTags.FindAll(tag => tag.ApplicationTagKind == ApplicationTagKind.Normal).ToArray();
        }

        /// <summary>
        /// The Normal tags of the application that tag iTaggedApplicationID.
        /// </summary>
        public ApplicationTag[] GetApplicationTagsByApplication(int iApplicationID, int iTaggedApplicationID)
        {
            return new List<ApplicationTag>(new ApplicationTagReader().DAO.GetByApplicationAndTaggedApplication(iApplicationID, iTaggedApplicationID)).ToArray();
        }

        /// <summary>
        /// IDs of the applications that the tag of the application covers; none if the tag is not
        /// one of its tags.
        /// </summary>
        public int[] GetApplicationIDsByApplicationTag(int iApplicationID, int iApplicationTagID)
        {
            List<int> lstApplicationIDs = new List<int>();
            foreach (ApplicationTag tag in new List<ApplicationTag>(new ApplicationTagReader().GetByApplicationAndApplicationTag(iApplicationID, new int[] { iApplicationTagID })))
                lstApplicationIDs.AddRange(ApplicationTagReader.GetApplicationIDs(tag));
            return lstApplicationIDs.ToArray();
        }

        /// <summary>
        /// Creates a Normal tag in the application and returns its ID.
        /// </summary>
        public int CreateApplicationTag(int iApplicationID, string strApplicationTagName)
        {
            return CreateApplicationTag(iApplicationID, strApplicationTagName, ApplicationTagKind.Normal);
        }

        /// <summary>
        /// Creates a tag of the kind in the application and returns its ID.
        /// </summary>
        public int CreateApplicationTag(int iApplicationID, string strApplicationTagName, ApplicationTagKind kind)
        {
            ApplicationTagWriter writer = new ApplicationTagWriter();
            writer.ApplicationID = iApplicationID;
            writer.Name = strApplicationTagName;
            writer.ApplicationTagKind = kind;
            writer.Update();
            return writer.ID;
        }

        /// <summary>
        /// Renames the tag; false if there is no such tag.
        /// </summary>
        public bool ModifyApplicationTag(int iApplicationTagID, string strApplicationTagName)
        {
            ApplicationTagWriter writer = m_LoadTag(iApplicationTagID);
            if (writer == null)
                return false;
            writer.Name = strApplicationTagName;
            writer.Update();
            return true;
        }

        /// <summary>
        /// Deletes the tag; false if there is no such tag.
        /// </summary>
        public bool RemoveApplicationTag(int iApplicationTagID)
        {
            ApplicationTagWriter writer = m_LoadTag(iApplicationTagID);
            if (writer == null)
                return false;
            writer.Remove();
            writer.Update();
            return true;
        }

        /// <summary>
        /// Adds the application to the tag; false if there is no such tag.
        /// </summary>
        public bool AssignApplication(int iApplicationTagID, int iApplicationID)
        {
            return AssignApplications(iApplicationTagID, new int[] { iApplicationID }, false);
        }

        /// <summary>
        /// Takes the application out of the tag; false if there is no such tag.
        /// </summary>
        public bool UnassignApplication(int iApplicationTagID, int iApplicationID)
        {
            ApplicationTagWriter writer = m_LoadTag(iApplicationTagID);
            if (writer == null)
                return false;
            writer.ApplicationIDs.Remove(iApplicationID);
            writer.Update();
            return true;
        }

        /// <summary>
        /// Adds the applications to the tag; with bClean the tag then holds exactly these
        /// applications. False if there is no such tag.
        /// </summary>
        public bool AssignApplications(int iApplicationTagID, int[] arrApplicationIDs, bool bClean)
        {
            ApplicationTagWriter writer = m_LoadTag(iApplicationTagID);
            if (writer == null)
                return false;
            if (bClean)
                writer.ApplicationIDs.Clear();
            foreach (int iApplicationID in arrApplicationIDs)
            {
                if (!writer.ApplicationIDs.Contains(iApplicationID))
                    writer.ApplicationIDs.Add(iApplicationID);
            }
            writer.Update();
            return true;
        }

        /// <summary>
        /// The application tag with the ID, or null if there is none.
        /// </summary>
        private static ApplicationTagWriter m_LoadTag(int iApplicationTagID)
        {
            ApplicationTagWriter writer = new ApplicationTagWriter();
            writer.LoadByID(iApplicationTagID);
            if (writer.ID == 0 || writer.BOType != typeof(ApplicationTagWriter).FullName)
                return null;
            return writer;
        }
    }
}
