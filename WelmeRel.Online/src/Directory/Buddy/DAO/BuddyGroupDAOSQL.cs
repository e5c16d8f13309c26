using System;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Directory.Buddy.DAO
{
    /// <summary>
    /// Buddy group DAO shared by the MSSQL and MySQL variants; adds lookup by owner.
    /// </summary>
    public abstract class BuddyGroupDAOSQL : Privitix.Directory.DAO.GroupDAOSQL 
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public BuddyGroupDAOSQL()
            : base()
        {
        }


        /// <summary>
        /// Load a buddygroup that the user owns.
        /// </summary>
        /// <param name="iGateUserID">The id of GateUser that owns the buddygroup.</param>
        /// <throws cref="Privitix.Directory.DAO.GroupNotFoundException">If no buddygroup for the GateUser was found</throws>
        public virtual void LoadByOwner(int iGateUserID, int iAppId)
        {
            // Selects groups where the user holds the right named 'Owner' within the given
            // application. If several groups match, all of them are filled.
            String strSql =
                "SELECT g.* " +
                "FROM groups g " +
                "INNER JOIN user_groups ug " +
                    "ON g.group_id = ug.group_id " +
                "INNER JOIN group_rights gr " +
                    "ON gr.group_right_id = ug.group_right_id " +
                "WHERE ug.user_id = " + iGateUserID + " " +
                    "AND gr.group_right_name ='Owner' AND g.application_id = " + iAppId;
            Fill(strSql, "groups");
            // Also thrown when the user owns groups only in other applications.
            if (IsBaseEmpty)
            {
                throw new GroupNotFoundException("The BuddyGroup was not found for GateUser.ID " + iGateUserID);
            }
        }

        /// <summary>
        /// Only forwards to the base class; any per-load handling would go here.
        /// </summary>
        protected override void OnLoaded(string strTableName)
        {
            base.OnLoaded(strTableName);
        }

    }//End of Class
}//end of namespace
