using System;
using System.Collections;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Configuration;
using Privitix.ObjectEvent;
using Privitix.Templating;
using Privitix.Directory.Security.DAO;

namespace Privitix.Directory.Security
{
    /// <summary>
    /// A class involved in managing and retrieving privileges from the underlying data structure.
    /// </summary>
    public class PrivilegeManager : IPublisher
    {
        private PrivilegeWriterDAOSQL m_PrivWriterDAO;
        private PrivilegeReaderDAOSQL m_PrivReaderDAO;
        private RoleTagReaderDAOSQL m_RoleTagReaderDAO;

        public const string USER_ROLES_REMOVED_TRN_COMPLETE = "RoleTagRemoved";
		#region AccessController

        /// <summary>
        /// This class is responsible for controlling access.  It verifies if a specific user has access to an object. 
		/// NOTE -- use this class only on the server during a managed session. 
        /// </summary>
        public class AccessController
        {

		    #region public static bool CheckAccess

            /// <summary>
            /// Checks the privileges of the given member roles to determine if access is permitted.
            /// 
            /// The following is true for the access check:
            /// The first element in the collection must be a master role.
            /// All restricted access objects are loaded into the role.
            /// A false negative is defined as a role where its restricted access object does not 
            /// contain the object whose access is being checked.
            /// False negative means that the role has allow restriction, or that the role has deny restriction.
            /// IF the object matches the list, then the object is either allowed or denied. 
            /// (that is false positive in the role).
            /// Reverse is true of false negative.  False negative means that the object wasn't found in the list, but if it
            /// would match the list it would be either allowed or denied according the the role (false positive)
            /// Access is permitted only when:
            /// All roles are not privileged to access the object or...
            /// When at least one normal role is privileged to access an object, false negative of that role does not
            /// permit any of the roles (whether normal or master) access.  Since false negative means that true access
            /// is false, any role that has a false negative action will deny an access request.
            /// </summary>
            /// <param name="memberOfRoles">the set of roles for the session</param>
            /// <param name="strPrivilegeName">the name of the privilege</param>
            /// <param name="iObjectID">the object id</param>
            /// <returns></returns>
            public static bool CheckAccess( RoleTag[] memberOfRoles, string strPrivilegeName, int iObjectID )
            {
                // A null role set or privilege name always denies, so callers never need to guard
                // these before asking.
                if ( memberOfRoles == null || strPrivilegeName == null ) return false;

                // Starts as deny: with no roles, or when no normal role grants the object, the
                // result stays false.
                bool b = false;

                // Order matters: a normal role can set true, but a master role met later can still
                // break out with false, so a master veto wins wherever it sits in the array.
                for ( int i = 0 ; i < memberOfRoles.Length ; i++ )
                {
                    RoleTag rt = memberOfRoles[ i ];
                    // A privilege with an ID of zero or less is treated as "role lacks this
                    // privilege".
                    Privilege p = rt.FindPrivilege( strPrivilegeName );
                    if ( p.ID > 0 )
                    {
                        // Allow means the role's restriction list names the permitted objects;
                        // otherwise it names the refused ones. Matching the list must then equal
                        // this flag for the object to pass.
                        bool hasRestrictedAccess = ( p.Kind == PrivilegeKind.Allow );

                        if ( rt.Kind == RoleTagKind.Master )
                        {
                            // With ApplicationLocalObjects set, the master role applies no object
                            // check here; the result then rests on the normal roles alone.
                            if ( p.ApplicationLocalObjects )
                            {
                                // if for a specific module the restrict to domain objects is on,
                                // we let access control happen in the module code
                            }
                            else
                            {
                                // The master role vetoes when list membership disagrees with its
                                // kind. Example: an Allow privilege whose list holds objects 3 and
                                // 7 vetoes object 5, because false != true.
                                if ( rt.ContainsAccessRestriction( strPrivilegeName, iObjectID ) != hasRestrictedAccess )
                                {
                                    // if this is the master role and the object is not on the role list, access is denied
                                    b = false;
                                    break;
                                }
                            }
                        }
                        else if ( rt.Kind == RoleTagKind.Normal )
                        {
                            // Same test as the master, but a match grants and a mismatch is
                            // ignored, so one granting normal role is enough unless a master role
                            // vetoes.
                            if ( rt.ContainsAccessRestriction( strPrivilegeName, iObjectID ) == hasRestrictedAccess )
                            {
                                // if role entitles this person to the object, then he gets to access it regardless of
                                // other roles
                                b = true;
                            }
                        }
                    }
                    else
                    {
                        // A master role without the privilege denies outright; a normal role
                        // without it is just skipped.
                        if ( rt.Kind == RoleTagKind.Master )
                        {
                            // if the master role is missing this privilege, access is denied
                            b = false;
                            break;
                        }
                    }
                }

                return b;
            }
            #endregion

		    #region public static bool CheckAccess

            /// <summary>
            /// Checks the privileges of the given member roles to determine if access is permitted. 
            /// 
            /// The following is true for the access check:
            /// The first element in the collection must be a master role.
            /// All restricted access objects are loaded into the role.
            /// A false negative is defined as a role where its restricted access object does not 
            /// contain the object whose access is being checked.
            /// False negative means that the role has allow restriction, or that the role has deny restriction.
            /// IF the object matches the list, then the object is either allowed or denied. 
            /// (that is false positive in the role).
            /// Reverse is true of false negative.  False negative means that the object wasn't found in the list, but if it
            /// would match the list it would be either allowed or denied according the the role (false positive)
            /// Access is permitted only when:
            /// All roles are not privileged to access the object or...
            /// When at least one normal role is privileged to access an object, false negative of that role does not
            /// permit any of the roles (whether normal or master) access.  Since false negative means that true access
            /// is false, any role that has a false negative action will deny an access request.
            /// </summary>
            /// <param name="arrRoleTag">the set of roles for the session</param>
            /// <param name="iUserID">who is trying to access</param>
            /// <param name="strPrivilegeName">the name of the privilege</param>
            /// <param name="iObjectID">the object id</param>
            /// <returns></returns>
            public static bool CheckAccess( RoleTag[] arrRoleTag, int iUserID, string strPrivilegeName, int iObjectID )
            {
                // Same rules as the overload without a user, except only roles the user belongs to
                // are considered.
                if ( arrRoleTag == null || strPrivilegeName == null )
                {
                    return false;
                }

                bool b = false;

                for ( int i = 0 ; i < arrRoleTag.Length ; i++ )
                {
                    RoleTag rt = arrRoleTag[ i ];
                    // Roles the user is not in take no part, not even a master role, so a user
                    // outside every master role is never vetoed by one.
                    if ( rt.IsInTag( iUserID ) )
                    {
                        Privilege p = rt.FindPrivilege( strPrivilegeName );
                        if ( p.ID > 0 )
                        {
                            bool hasRestrictedAccess = ( p.Kind == PrivilegeKind.Allow );

                            if ( rt.Kind == RoleTagKind.Master )
                            {
                                if ( p.ApplicationLocalObjects )
                                {
                                    // if for a specific module the restrict to domain objects is on,
                                    // we let access control happen in the module code
                                }
                                else
                                {
                                    // Equivalent to comparing with != against hasRestrictedAccess:
                                    // list membership that disagrees with the privilege kind
                                    // vetoes the object.
                                    if ( rt.ContainsAccessRestriction( strPrivilegeName, iObjectID ) == !hasRestrictedAccess )
                                    {
                                        // if this is the master role and the object is not on the role list, access is denied
                                        b = false;
                                        break;
                                    }
                                }
                            }
                            else if ( rt.Kind == RoleTagKind.Normal )
                            {
                                // A match on any normal role the user is in grants access, unless
                                // a later master role breaks with false.
                                if ( rt.ContainsAccessRestriction( strPrivilegeName, iObjectID ) == hasRestrictedAccess )
                                {
                                    // if role entitles this person to the object, then he gets to access it regardless of
                                    // other roles
                                    b = true;
                                }
                            }
                        }
                        else
                        {
                            if ( rt.Kind == RoleTagKind.Master )
                            {
                                // if the master role is missing this privilege, access is denied
                                b = false;
                                break;
                            }
                        }
                    }
                }

                return b;
            }
            #endregion

		    #region public static IEnumerable FilterAccessRestrictedObjects
            /// <summary>
            /// Filters objects that are within a certain enumerable collection. Only objects which
            /// the user has access to will remain in the collection.
            /// This method should only be used in the server during a managed session. 
            /// </summary>
            /// <param name="arrRoleTags">a collection of rolesfor the session</param>
            /// <param name="iUserID">the user id accessing the object</param>
            /// <param name="en">the enumerable collection to filter from</param>
            /// <param name="strPrivilegeName">the name of the privilege</param>
            /// <returns></returns>
            public static IEnumerable<T> FilterAccessRestrictedObjects<T>( RoleTag[] arrRoleTags, int iUserID, IEnumerable<T> en, string strPrivilegeName ) where T : IBORepresentation
            {
                // Deferred: nothing is checked until the result is enumerated, and each element
                // costs a full CheckAccess pass over all roles.
                foreach ( T o in en )
                {
                    if ( AccessController.CheckAccess( arrRoleTags, iUserID, strPrivilegeName, o.ID ) )
                    {
                        yield return o;
                    }
                }
            }
            #endregion

		    #region public static bool CheckAccess
            /// <summary>
            /// Checks the privileges of the given member roles to determine if access is permitted. This method
            /// should only be used for UI Enable/Disable or for checking for application access, and not for 
            /// object level access control.  When an object level access control is needed, use another
            /// CheckAccess method.
            /// </summary>
            /// <param name="roleMembership">the set of roles for the session</param>
            /// <param name="strPrivilegeName">the name of the privilege</param>
            /// <returns></returns>
            public static bool CheckAccess( RoleTag[] roleMembership, string strPrivilegeName )
            {
                // Only privilege presence is checked here; restriction lists are ignored, so
                // object-level rules do not apply.
                if ( roleMembership == null || strPrivilegeName == null ) return false;

                bool b = false;

                for ( int i = 0 ; i < roleMembership.Length ; i++ )
                {
                    RoleTag rt = roleMembership[ i ];
                    // A master role lacking the privilege denies at once, even if an earlier
                    // normal role already granted it.
                    if ( ( rt.Kind == RoleTagKind.Master ) && ( !rt.ContainsPrivilegeName( strPrivilegeName ) ) )
                    {
                        b = false;
                        break;
                    }

                    // Any normal role holding the privilege grants, as long as no master role
                    // lacking it follows.
                    if ( ( rt.Kind == RoleTagKind.Normal ) && ( rt.ContainsPrivilegeName( strPrivilegeName ) ) )
                    {
                        b = true;
                    }
                }

                return b;
            }
            #endregion

		    #region public static bool CheckAccess
            /// <summary>
            /// Checks the privileges of the given member roles to determine if access is permitted. This method
            /// should only be used for UI Enable/Disable,  and not for 
            /// object level access control.  When an object level access control is needed, use another
            /// CheckAccess method.
            /// </summary>
            /// <param name="arrRoleTags">the set of roles for the session</param>
            /// <param name="iUserID">the user id of the user trying to access the resource</param>
            /// <param name="strPrivilegeName">the name of the privilege</param>
            /// <returns></returns>
            public static bool CheckAccess( RoleTag[] arrRoleTags, int iUserID, string strPrivilegeName )
            {
                if ( arrRoleTags == null || strPrivilegeName == null ) return false;

                bool b = false;

                for ( int i = 0 ; i < arrRoleTags.Length ; ++i )
                {
                    RoleTag rt = arrRoleTags[ i ];
                    // Only roles the user belongs to are considered; a master role the user is not
                    // in cannot veto.
                    if ( rt.IsInTag( iUserID ) )
                    {
                        if ( ( rt.Kind == RoleTagKind.Master ) && ( !rt.ContainsPrivilegeName( strPrivilegeName ) ) )
                        {
                            b = false;
                            break;
                        }

                        if ( ( rt.ContainsPrivilegeName( strPrivilegeName ) ) && ( rt.Kind == RoleTagKind.Normal ) )
                        {
                            b = true;
                        }
                    }
                }

                return b;
            }
            #endregion

		    #region public static List<Privilege> GetApplicationPrivileges

            /// <summary>
            /// Returns all the privileges a user has access to in this application. To which the user is not restricted.
            /// </summary>
            /// <param name="arrRoleTags">the set of roles for the session</param>
            /// <param name="iUserID">user</param>
            /// <returns></returns>
            public static List<Privilege> GetApplicationPrivileges( RoleTag[] arrRoleTags, int iUserID )
            {
                // A null role set yields an empty list rather than null, so callers can iterate
                // directly.
                if ( arrRoleTags == null ) return new List<Privilege>();

                List<Privilege> lstPriv = new List<Privilege>();
                RoleTag rtMaster = null;

                for ( int i = 0 ; i < arrRoleTags.Length ; ++i )
                {
                    RoleTag rt = arrRoleTags[ i ];

                    // get master role
                    if ( rt.Kind == RoleTagKind.Master )
                    {
                        // The master role is remembered whether or not the user is in it; if there
                        // are several, the last one in the array is used.
                        rtMaster = arrRoleTags[ i ];
                    }

                    // Only normal roles the user belongs to contribute privileges; the master role
                    // only filters.
                    if ( rt.IsInTag( iUserID ) )
                    {
                        // add privilege to list but stay distinct
                        if ( ( rt.Kind == RoleTagKind.Normal ) )
                        {
                            for ( int j = 0 ; j < rt.Privileges.Count ; j++ )
                            {
                                // Contains uses Privilege equality, so duplicates across roles are
                                // dropped according to how Privilege compares.
                                if ( !lstPriv.Contains( rt.Privileges[ j ] ) )
                                {
                                    lstPriv.Add( rt.Privileges[ j ] );
                                }
                            }
                        }
                    }
                }

                // remove privileges that aren't allowed by the master
                if ( rtMaster != null )
                {
                    // Without a master role in the set, nothing is filtered and the union of the
                    // normal roles is returned.
                    lstPriv.RemoveAll(
                        delegate( Privilege p )
                        {
                            return ( !rtMaster.Privileges.Contains( p ) );
                        }
                    );
                }

                return lstPriv;
            }
            #endregion
        }
		#endregion

        #region public Privilege Save

        /// <summary>
        /// Save a specific privilege.  If the privilege is not set to Immutable, then the save operation 
        /// performs an insertion or update statement on the underlying data structure.  Otherwise, the 
        /// Save operation does nothing.
        /// </summary>
        /// <param name="priv">the privilege to save</param>
        /// <returns>the privilege saved</returns>
        public Privilege Save( Privilege priv )
        {
            // A null business object type is passed through to the DAO.
            return Save( priv, null );
        }
        #endregion

        #region public Privilege Save

        /// <summary>
        /// Save the privilege with the applicable application business object type.  This method
        /// is useful for saving domain level privileges.
        /// </summary>
        /// <param name="strApplicationBOType"></param>
        /// <param name="priv"></param>
        /// <returns></returns>
        public Privilege Save( Privilege priv, string strApplicationBOType )
        {
            // The template Guid comes from this fixed Guid plus the privilege name, so saving the
            // same name twice yields the same template Guid each time.
            Guid gInstall = new Guid( "{09699FEE-8C34-4ec6-8A7D-30B963A57F9A}" );
            return Save( priv, strApplicationBOType, TemplateManager.CreateGuid( gInstall, priv.Name ) );
        }
        #endregion

        #region public Privilege Save

        /// <summary>
        /// Save the given privilege with the appropriate privilege and template Guid.
        /// Typically, this method is called during installation of modules (i.e. FormNET).
        /// There are modules that have the same privilege name but different concepts.  The 
        /// template guid helps differentiate the usage of these privileges.
        /// </summary>
        /// <param name="strApplicationBOType"></param>
        /// <param name="templateGuid"></param>
        /// <param name="priv"></param>
        /// <returns></returns>
        public Privilege Save( Privilege priv, string strApplicationBOType, Guid templateGuid )
        {
            // The DAO result, not the argument, is used from here on so that its database ID is
            // the one registered for templating.
            Privilege savedPrivilege = PrivWriterDAO.Add( priv, strApplicationBOType );

            TemplateManager tm = new TemplateManager( );
            // Registers the saved privilege as a template entry under the PrivilegeWriter type
            // name; Remove looks it up with the same ID and type name.
            tm.Add( savedPrivilege.ID, typeof( PrivilegeWriter ).FullName, 0, null, templateGuid, 0, false, false );
            return savedPrivilege;
        }
        #endregion

        #region public void Remove

        /// <summary>
        /// Removes the specified privilege from the underlying data structure.
        /// </summary>
        /// <param name="priv">the privilege to remove</param>
        public void Remove( Privilege priv )
        {
            // The template entry is removed before the privilege row, keyed by the same ID and
            // type name used in Save.
            TemplateManager tm = new TemplateManager( );
            tm.Remove( priv.ID, typeof( PrivilegeWriter ).FullName );
            this.PrivWriterDAO.Remove( priv );
        }
        #endregion

        #region public IEnumerable<Privilege> GetPrivileges

        /// <summary>
        /// Give a list of privileges.
        /// </summary>
        /// <returns></returns>
		public IEnumerable<Privilege> GetPrivileges( )
		{
			return this.PrivReaderDAO.GetPrivileges( );
		}
        #endregion

        #region public Privilege GetPrivilege

        /// <summary>
        /// Fetches a specific privilege given a privilege name.
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public Privilege GetPrivilege( string strName )
        {
            return this.PrivReaderDAO.GetPrivilege( strName );
        }
        #endregion

        #region public IEnumerable<Privilege> GetPrivileges

        /// <summary>
        /// Retrieves a given collection of privileges based on a user.
        /// </summary>
        /// <param name="iUserID">the user id</param>
        /// <returns></returns>
		public IEnumerable<Privilege> GetPrivileges( int iUserID )
		{
            return this.PrivReaderDAO.GetPrivileges( iUserID );
		}
        #endregion

        #region public IEnumerable<Privilege> GetPrivileges

        /// <summary>
        /// Retrieves a given collection of privileges based on applicationid and user.
        /// If the user is a member of a master role, only privileges that are set at the
        /// role level is returned.
        /// </summary>
        /// <param name="iApplication">the application id</param>
        /// <param name="iUserID">the user id</param>
        /// <returns></returns>
		public IEnumerable<Privilege> GetPrivileges( int iApplication, int iUserID )
		{
            return this.PrivReaderDAO.GetPrivileges( iApplication, iUserID );
		}
        #endregion

        #region public bool IsPrivilegeEnabledInApplication

        /// <summary>
        /// Checks whether a privilege is enabled in an application.  You can use this method 
        /// to verify whether a privilege should be currently available in the UI, or code 
        /// segments.  This only checks whether the privilege is enabled in the application as
        /// a whole.  For further checking, call the AccessController.CheckAccess methods.
        /// </summary>
        /// <param name="iApplicationID">the application id to check against</param>
        /// <param name="strName">the privilege name to check</param>
        /// <returns></returns>
        public bool IsPrivilegeEnabledInApplication( int iApplicationID, string strName )
        {
            return this.PrivReaderDAO.IsPrivilegeEnabledInApplication( iApplicationID, strName );
        }
        #endregion

        #region public IEnumerable<int> GetApplicationsByAccessRestrictedPrivilegeObject

        /// <summary>
        /// Retrieves a collection of application ids whose privileges are available in certain
        /// objects.  This method is useful when a certain privilege refers to a specific object.
		/// And the object is dependent on an application. For example
		/// a PUBLIC_DOCUMENT_TYPE_LIST is a privilege on PUBLIC_DOCUMENT_TYPE objects which exist
		/// in an application.  To get a list of applications which have the PUBLIC_DOCUMENT_TYPE_LIST
		/// privilege on a specific object, call this:
		/// 
		/// PrivilegeManager manager = new PrivilegeManager();
		/// manager.GetApplicationsByAccessRestrictedPrivilegeObject( "PUBLIC_DOCUMENT_TYPE_LIST", 3 );
		/// 
        /// The passed parameters is the privilege name and the database id of the privilege object.
        /// The returned integer values reflects the application ids.
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="iObjectID"></param>
        /// <returns></returns>
        public IEnumerable<int> GetApplicationsByAccessRestrictedPrivilegeObject( string strName, int iObjectID )
        {
            return this.PrivReaderDAO.GetApplicationsByAccessRestrictedPrivilegeObject( strName, iObjectID );
        }
        #endregion

        #region public IEnumerable<Privilege> GetManagablePrivileges

        /// <summary>
        /// Returns the privileges for the given application business object type as read by the
        /// privilege reader.
        /// </summary>
        public IEnumerable<Privilege> GetManagablePrivileges( string strApplicationBOType )
        {
            return this.PrivReaderDAO.GetManagablePrivileges( strApplicationBOType );
        }
        #endregion

        #region public IEnumerable<RoleTag> GetRoles()
        /// <summary>
        /// Retrieves a collection of roles in a user and an application.
        /// </summary>
        /// <param name="iApplication">the application</param>
        /// <param name="iUserID">the user</param>
        /// <returns></returns>
        public IEnumerable<RoleTag> GetRoles( int iApplication, int iUserID )
        {
            return this.RoleTagReaderDAO.GetRoles( iApplication, iUserID );
        }
        #endregion

        #region public RoleTag GetRole( int iApplicationID, string strName )

        /// <summary>
        /// Retrieves a specific role in the application given the role name.  Privilege information 
        /// are also bounded in the result.
        /// </summary>
        /// <param name="iApplicationID">the application id</param>
        /// <param name="strName">the name of the role</param>
        /// <returns></returns>
        public RoleTag GetRole( int iApplicationID, string strName )
        {
            return this.RoleTagReaderDAO.GetRole( iApplicationID, strName );
        }
        #endregion

        #region public IEnumerable<RoleTag> GetRoles( int iApplicationID )
        /// <summary>
        /// Retrieves a collection of roles in the application.
        /// </summary>
        /// <param name="iApplicationID">the application</param>
        /// <returns></returns>
        public IEnumerable<RoleTag> GetRoles( int iApplicationID )
        {
            return this.RoleTagReaderDAO.GetRoles( iApplicationID );
        }
        #endregion

        #region public IEnumerable<RoleTag> LoadForSession( Session session )

        [Obsolete( "Use Privitix.Directory.Security.RoleTagStore" )]
        public IEnumerable<RoleTag> LoadForSession( Session session )
        {
            IEnumerable<RoleTag> arrRoleTags = null;
            // A null session yields null, not an empty collection.
            if ( session != null )
            {
                arrRoleTags = LoadForSession( session.ApplicationID, session.UserID );
            }
            else
            {
                arrRoleTags = null;
            }
            return arrRoleTags;
        }
        #endregion

        #region public IEnumerable<RoleTag> LoadForSession( int iApplicationID, int iUserID )

        [Obsolete( "Use Privitix.Directory.Security.RoleTagStore" )]
        public IEnumerable<RoleTag> LoadForSession( int iApplicationID, int iUserID )
        {
            IEnumerable<RoleTag> arrRoleTags = null;
            // Application ID zero yields null rather than a query.
            if ( iApplicationID != 0 )
            {
                arrRoleTags = RoleTagReaderDAO.LoadForSession( iApplicationID, iUserID );
            }
            else
            {
                arrRoleTags = null;
            }
            return arrRoleTags;
        }
        #endregion

        #region public IEnumerable<int> LoadUserAccessForSession

        /// <summary>
        /// Loads the USER accesses given the session.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [Obsolete( "160125: Session uses UserTagStore." )]
        public IEnumerable<int> LoadUserAccessForSession( Session session )
        {
			// The session must not be null; its properties are read directly.
			return this.RoleTagReaderDAO.LoadUserAccessForSession( session.ApplicationID, session.UserID );
        }
        #endregion

        #region public IEnumerable<int> LoadUserAccessForUser
        
        /// <summary>
        /// Loads the USER accesses given the user information. 
        /// </summary>
        /// <param name="iApplicationID">the application id</param>
        /// <param name="iUserID">the user id field</param>
        /// <returns></returns>
        [Obsolete( "160125: Session uses UserTagStore." )]
        public IEnumerable<int> LoadUserAccessForUser( int iApplicationID, int iUserID )
        {
			return this.RoleTagReaderDAO.LoadUserAccessForSession( iApplicationID, iUserID );
        }
        #endregion

        #region public IEnumerable<int> LoadTagAccessForSession
        
        /// <summary>
        /// Loads the TAG accesses given the session.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [Obsolete( "160125: Session uses UserTagStore." )]
        public IEnumerable<int> LoadTagAccessForSession( Session session )
        {
			// The session must not be null; its properties are read directly.
			return this.RoleTagReaderDAO.LoadTagAccessForSession( session.ApplicationID, session.UserID );
        }
        #endregion

        #region public IEnumerable<int> LoadTagAccessForUser
        
        /// <summary>
        /// Loads the TAG accesses given the user information. 
        /// </summary>
        /// <param name="iApplicationID">the application id</param>
        /// <param name="iUserID">the user id field</param>
        /// <returns></returns>
        [Obsolete( "160125: Session uses UserTagStore." )]
        public IEnumerable<int> LoadTagAccessForUser( int iApplicationID, int iUserID )
        {
			return this.RoleTagReaderDAO.LoadTagAccessForSession( iApplicationID, iUserID );
        }
        #endregion

        #region public void RemoveUserFromApplicationRoles

        /// <summary>
        /// Removes a martini user from all the application roles.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="iUserID"></param>
        public void RemoveUserFromApplicationRoles( int iApplicationID, int iUserID )
        {
            // Role and tag IDs are captured before any role is changed, so the completion event
            // still reports what the user was in.
            List<int> _lstRoleIDs = new List<int>(
                Array.ConvertAll( RoleTagStore.GetInstance().Get( iUserID, iApplicationID ), ( _role ) => _role.ID )
            );

            List<int> _lstTagIDs = new List<int>(
                Array.ConvertAll(
                    UserTagStore.GetInstance().GetByUser( iUserID, iApplicationID ),
                    ( _tag ) => _tag.ID
                )
            );

            // Each role is reloaded by ID and written back with the user removed from its member
            // list.
            foreach ( int iRoleID in _lstRoleIDs )
            {
                RoleTagWriter roleTagWriter = new RoleTagWriter( );
                roleTagWriter.LoadByID( iRoleID );
                roleTagWriter.UserIDs.Remove( iUserID );
                roleTagWriter.Update( );
            }

            // The event is deferred until the transaction finishes, so subscribers see it only
            // after the role updates are done. It carries application ID, user ID, role IDs and
            // tag IDs, in that order.
            TransactionDoneHelper.OnTransactionDone( delegate( Transaction _transaction, bool _success )
            {
                if ( !_success ) return;
				object[] arrParams = new object[] { iApplicationID, iUserID, _lstRoleIDs, _lstTagIDs };
                new ObjectEventManager( ).Signal( this, USER_ROLES_REMOVED_TRN_COMPLETE, arrParams );
            } );
        }
        #endregion

        #region public IEnumerable<string> GetCategories

        /// <summary>
        /// Gets all the distinct categories for a privilege.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetCategories( string strApplicationBOType )
        {
            return this.PrivReaderDAO.GetCategories( strApplicationBOType );
        }
        #endregion

        #region public void EnablePrivilegeForAllApplications

        /// <summary>
        /// Adds a privilege to Master and specified roles in all added applications of a certain type.
        /// </summary>
        /// <param name="p">Privilege to add to specified roles</param>
        /// <param name="strApplicationBoType">Application type to add privileges to</param>
        public void EnablePrivilegeForAllApplications( Privilege p, string strApplicationBoType )
        {
            // Does nothing for an unsaved privilege, for one without tags, or for an empty
            // application type.
            if ( p.ID > 0 && p.Tags != null && !string.IsNullOrEmpty( strApplicationBoType ) )
            {
                string[] arrRoleNames = p.Tags;

                // The master role is always included, so an enabled privilege is never vetoed by
                // the master role in the access checks.
                if ( Array.IndexOf( arrRoleNames, "_Master" ) == -1 )
                {
                    // Array.Resize allocates a new array here, so p.Tags itself is left unchanged.
                    Array.Resize( ref arrRoleNames, arrRoleNames.Length + 1 );
                    arrRoleNames[ arrRoleNames.Length - 1 ] = "_Master";
                }

                List<ApplicationBag> lstApp = new List<ApplicationBag>(
					new ApplicationReader( ).GetByBOType( strApplicationBoType )
                );

                foreach ( ApplicationBag _app in lstApp )
                {
                    RoleTag[] arrRoleTags = RoleTagStore.GetInstance( ).Get( _app.ID );

                    for ( int i = 0 ; i < arrRoleTags.Length ; i++ )
                    {
                        RoleTag _rt = arrRoleTags[ i ];

                        // Roles are matched by exact, case-sensitive name; roles that already hold
                        // the privilege are skipped, so repeated calls add nothing twice.
                        if ( ( !_rt.Privileges.Contains( p ) ) && ( Array.Exists( arrRoleNames,
                            delegate( string _name )
                            {
                                return _name == _rt.Name;
                            }
                        ) ) )
                        {
                            RoleTagWriter roleTagWriter = new RoleTagWriter ();
                            roleTagWriter.LoadByID( _rt.ID );
                            roleTagWriter.AddPrivilege( p );
                            roleTagWriter.Update( );
                        }
                    }
                }
            }
        }
        #endregion

        #region public void AddToMasterAndRolesWithPrivilege

        /// <summary>
        /// Adds addPriv to each application's master role and to every role holding the privilege
        /// named strPrivNameOfRole, across all applications of the given type.
        /// </summary>
        public void AddToMasterAndRolesWithPrivilege( Privilege addPriv, string strPrivNameOfRole, string strApplicationBOType )
        {
            if ( strPrivNameOfRole != null && strApplicationBOType != null )
            {
                Privilege priv = GetPrivilege( strPrivNameOfRole );

                // An unknown privilege name (ID zero or less) makes the whole call a no-op.
                if ( priv.ID > 0 )
                {
					ApplicationReader appReader = new ApplicationReader();
                    foreach ( ApplicationBag app in appReader.GetByBOType( strApplicationBOType ) )
                    {
                        RoleTagWriter masterRole = new RoleTagWriter( );
                        // The master role is loaded by its fixed name "_Master" in each
                        // application.
                        masterRole.LoadByName( "_Master", app.ID );
                        masterRole.AddPrivilege( addPriv );
                        masterRole.Update( );

                        RoleManager rm = new RoleManager( app.ID, strApplicationBOType );

                        foreach ( RoleTag role in rm.GetRolesWithPrivilege( priv ) )
                        {
                            RoleTagWriter roleW = new RoleTagWriter( );
                            roleW.LoadByID( role.ID );
                            roleW.AddPrivilege( addPriv );
                            roleW.Update( );
                        }
                    }
                }
            }
        }
        #endregion

		#region ID
		/// <summary>
		/// Temporary ID created by the manager to allow for scheduling
		/// of events from publisher to subscriber.
		/// This is always zero.
		/// </summary>
		public int ID
		{ get{ return 0; } }
		#endregion

		#region PrivWriterDAO
        /// <summary>
        /// Created lazily on first use; subclasses can override it to supply another DAO.
        /// </summary>
        protected virtual PrivilegeWriterDAOSQL PrivWriterDAO
        {
            get
            {
                if ( this.m_PrivWriterDAO == null )
                {
                    this.m_PrivWriterDAO = new PrivilegeWriterDAOSQL();
                }

                return this.m_PrivWriterDAO;
            }
		}
        #endregion

		#region PrivReaderDAO
        /// <summary>
        /// Created lazily on first use; subclasses can override it to supply another DAO.
        /// </summary>
        protected virtual PrivilegeReaderDAOSQL PrivReaderDAO
        {
            get
            {
                if ( this.m_PrivReaderDAO == null )
                {
                    this.m_PrivReaderDAO = new PrivilegeReaderDAOSQL();
                }

                return this.m_PrivReaderDAO;
            }
		}
        #endregion

		#region RoleTagReaderDAO
        /// <summary>
        /// Created lazily on first use; subclasses can override it to supply another DAO.
        /// </summary>
        protected virtual RoleTagReaderDAOSQL RoleTagReaderDAO
        {
            get
            {
                if ( this.m_RoleTagReaderDAO == null )
                {
                    this.m_RoleTagReaderDAO = new RoleTagReaderDAOSQL();
                }

                return this.m_RoleTagReaderDAO;
            }
		}
		#endregion
	}
}
