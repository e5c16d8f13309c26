using System;
using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Directory.Security;

namespace Privitix.Directory
{
    /// <summary>
    /// Interface to the Session class.
    /// <seealso cref="Session"/>
    /// </summary>
    public interface ISession
    {
        /// <summary>
        ///  ID of the session
        /// </summary>
        int ID
        {
            // Identifies the session. The expiry and access checks below apply to the user of this
            // session.
            get;
        }

        /// <summary>
        /// Checks if session has expired.
        /// Throws an exception if it has expired.
        /// </summary>
        void CheckExpire();

        /// <summary>
        /// Check session has expired.
        /// Throws an exception if it has expired.
        /// </summary>
        /// <param name="bCanUpdateExpiration">Indicates wheter this call has reset the session expiration date.</param>
        void CheckExpire(bool bCanUpdateExpiration);

        /// <summary>
        /// Determines if current user has access to invoke privilegeName on object ObjectID
        /// </summary>
        /// <param name="strPrivilegeName">Privilege name</param>
        /// <param name="iObjectID">ApplicationTemplate/Instance/Tag/User ID</param>
        /// <returns>True access is granted, False otherwise</returns>
        bool CheckApplicationPrivilege(string strPrivilegeName, int iObjectID);

        /// <summary>
        /// Checks if current session user is member of the specified role/group
        /// </summary>
        /// <param name="strRoleName">Role name or group name</param>
        /// <returns>True if user is memeber of the role/group or if user is super user, otherwise false</returns>
        bool IsMemberOfRole(string strRoleName);

        /// <summary>
        /// Determines if current user has access to invoke privilegeName on any object of the specified type
        /// </summary>
        /// <param name="strPrivilegeName">Privilege name</param>
        /// <returns>True access is granted, False otherwise</returns>
        bool CheckApplicationPrivilege(string strPrivilegeName);

        /// <summary>
        /// Determines if current user has access to user iUserID
        /// </summary>
        /// <param name="iUserID">User ID</param>        
        /// <returns>True access is granted, False otherwise</returns>
        bool CheckUserLevelAccess(int iUserID);

        /// <summary>
        /// Determines if current user has access to tag instance by ID
        /// </summary>
        /// <param name="iTagID">Tag instance ID</param>
        /// 
        /// <returns>True access is granted, False otherwise</returns>
        bool CheckTagLevelAccess(int iTagID);

        /// <summary>
        /// Asserts if the document that boItem resides on are intended for the application instance 
        /// of the current session.
        /// 
        /// Checks if doc.getApplicationID() == session.getApplicationID() if item is not zero.
        /// Else, no assertion will be done.
        /// 
        /// <b>If applicationID is 0 it will NOT be asserted!</b>
        /// 
        /// Throws SessionException if there are no matching privilege
        /// </summary>
        /// <param name="boItem">Doc to assert for</param>
        void AssertApplicationID(Privitix.DAO.IApplicationAwareBOItem boItem);

        /// <summary>
        /// Assert that user is in session has all rights in arrPrivilegeNames.
        /// </summary>
        /// <param name="arrPrivilegeNames">All privileges that are to be asserted.</param>
        void AssertApplicationPrivileges(params String[] arrPrivilegeNames);

        /// <summary>
        /// Assert if user is in session has access to do strPrivilegeName on iObjectID.
        /// </summary>
        /// <param name="strPrivilegeName">Privilege name</param>
        /// <param name="iObjectID">ID to resource/location</param>
        void AssertApplicationPrivilege(string strPrivilegeName, int iObjectID);

        /// <summary>
        /// Assert user in session has access to ID of user.
        /// Throws DirectoryException if not.
        /// </summary>
        /// <param name="iUserID">The user ID.</param>
        void AssertUserLevelAccess(int iUserID);
    }
}
