/*
 * Builds and stores one user-action entry as a business object, and every one of its properties
 * reads and writes the UserActionWriterDAO set in the constructor. Handlers and OnEvent fill the
 * properties, LoadByGuid fills them from a stored entry, and the inherited Update persists them. A
 * static method forwards removal of user-action data to a separate DAO.
 */
using System;
using Privitix.DAO;
using WelmeRel.Terminal.UserAction.DAO;

namespace WelmeRel.Terminal.UserAction
{
    public class UserActionWriter : BOItem
    {
        /// <summary>
        /// The DAO must be set before any property is used, since each property reads
        /// DaoBaseObject.
        /// </summary>
        public UserActionWriter()
        {
            base.SetDaoObject(new UserActionWriterDAO());
        }

        protected UserActionWriterDAO DAO
        {
            get { return (UserActionWriterDAO)base.DaoBaseObject; }
        }

        public Guid Guid
        {
            get { return DAO.Guid; }
            set { DAO.Guid = value; }
        }

        public int UserID
        {
            get { return DAO.UserID; }
            set { DAO.UserID = value; }
        }

        public int ApplicationID
        {
            get { return DAO.ApplicationID; }
            set { DAO.ApplicationID = value; }
        }

        public int ObjectID
        {
            get { return DAO.ObjectID; }
            set { DAO.ObjectID = value; }
        }

        public string ObjectType
        {
            get { return DAO.ObjectType; }
            set { DAO.ObjectType = value; }
        }

        public string ObjectData
        {
            get { return DAO.ObjectData; }
            set { DAO.ObjectData = value; }
        }

        public string Category
        {
            get { return DAO.Category; }
            set { DAO.Category = value; }
        }

        public string Message
        {
            get { return DAO.Message; }
            set { DAO.Message = value; }
        }

        public DateTime Time
        {
            get { return DAO.Time; }
            set { DAO.Time = value; }
        }

        public bool Confirmed
        {
            get { return DAO.Confirmed; }
            set { DAO.Confirmed = value; }
        }

        /// <summary>
        /// Fills the writer through the DAO from the entry with this Guid; any property set
        /// afterwards overwrites the loaded value.
        /// </summary>
        public void LoadByGuid(Guid guid)
        {
            this.DAO.LoadByGuid(guid);
        }

        /// <summary>
        /// Uses a separate DAO instance, so no writer object is needed; the three arguments and the
        /// returned integer pass through unchanged.
        /// </summary>
        public static int RemoveUserActionData(int iApplicationID, DateTime dtOlderThan, int iCount)
        {
            UserActionWriterDAO dao = new UserActionWriterDAO();
            return dao.RemoveUserActionData(iApplicationID, dtOlderThan, iCount);
        }
    }
}
