/*
 * Implements a SOAP web service for the buddy tracker: listing groups and their users, registering
 * and activating accounts, inviting users, accepting or leaving groups, and searching users. Every
 * method resolves its context through the lazy private properties at the end of the class, in a
 * chain: the application from ApplicationIDHeader, the session from ASP.NET session state or the
 * decrypted SessionIDHeader, the logged-in GateUser from that session's user ID, and finally that
 * user's own buddy group. Each property caches its object in an instance field, so one instance
 * loads each object at most once. Failures are mostly logged and rethrown through
 * SoapExceptionFactory, while invitation and mail errors get named fault codes.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Net.Mail;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Mail;
using Privitix.Web.Services.Soap;

using WelmeRel.Admin.Service;
using WelmeRel.BuddyTracker;
using WelmeRel.Online;
using WelmeRel.Online.Directory;


namespace WelmeRel.WebService
{
	[WebService(Namespace="http://welmerel.com/")]
	public class WSBuddyManager: System.Web.Services.WebService
	{
		/// <summary>
		/// The SoapHeader attributes below bind the incoming header to this field by its member
		/// name, so the string "SessionIDHeader" in them must keep matching the field name.
		/// </summary>
		public SessionIDHeader SessionIDHeader;
		/// <summary>
		/// Its ApplicationID string is parsed with int.Parse in m_getBuddyTrackerApp, so a missing
		/// or non-numeric value fails there as a SoapException.
		/// </summary>
		public ApplicationIDHeader ApplicationIDHeader;
		
		/// <summary>
		/// Nothing is loaded here; the private properties load state on first use and read the
		/// header fields at that point.
		/// </summary>
		public WSBuddyManager()
		{
		}

		#region Retrieving BuddyLists
		[WebMethod]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public GroupSearchBag[] FetchGroups()
		{
			// Reading m_loggedInGateUser first resolves the session before the application, so a
			// bad session header fails before the application header is examined.
			m_logger.Trace("Enter");
		
			User u = m_loggedInGateUser;
			BuddyTrackerApplication btApp = m_getBuddyTrackerApp;
			GroupSearchBag[] groupArr = null;
			// Returns null instead of an empty array when the user or the application is missing.
			if(btApp != null && u != null)
				groupArr = btApp.GetGroupsWithAdminRightsByUser(u);

			m_logger.Trace("Exit groupArr = {0}", groupArr);
			return groupArr;
		}

		[WebMethod]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public GroupSearchBag[] FetchGroupById(int iGroupID)
		{
			// Same as FetchGroups, but narrowed to one group ID; the result is still an array.
			m_logger.Trace("Enter");
		
			User u = m_loggedInGateUser;
			BuddyTrackerApplication btApp = m_getBuddyTrackerApp;
			GroupSearchBag[] groupArr = null;
			if(btApp != null && u != null)
				groupArr = btApp.GetGroupWithAdminRightsByIdUserAndGroupId(u, iGroupID);

			m_logger.Trace("Exit groupArr = {0}", groupArr);
			return groupArr;
		}
		
		/// <summary>
		/// This method has no AuthExtension, so callers without a session can still read the users
		/// of a public group.
		/// </summary>
		[WebMethod]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public GateUserBag[] FetchPublicGateUsersByGroup(int iGroupId)
		{
			m_logger.Trace("Enter");
		
			BuddyTrackerApplication btApp = m_getBuddyTrackerApp;
			GateUserBag[] userArr = null;
			if(btApp != null)
			{
				Group g = new Group();	
				g.LoadByID(iGroupId);

				// A public group returns its public user list without touching the session.
				if(g.IsPublic == true)
				{
					userArr = btApp.GetPublicGateUsersByGroup(iGroupId);
				}
				else
				{
					// Any exception inside this try is swallowed, including one thrown while
					// loading the session from an absent header, and the result then stays null.
					try{
						if (g.IsInGroup(m_CurrentSession.User))
						{
							userArr = btApp.GetGateUsersByGroupGS(iGroupId);
						}						
					}
					catch (System.Exception)
					{}
				}
			}

			m_logger.Trace("Exit groupArr = {0}", userArr);
			return userArr;
		}

		[WebMethod]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public GateUserBag[] FetchGateUsersByRangeAndGroup(int iStart, int iStop, int iGroupID)
		{
			m_logger.Trace("Enter");
		
			// Uses the session's own User object, not the reloaded m_loggedInGateUser used by the
			// other methods.
			User u = m_CurrentSession.User;
			BuddyTrackerApplication btApp = m_getBuddyTrackerApp;
			GateUserBag[] userArr = null;
			if(btApp != null && u != null)
			{
				Group g = new Group();
				g.LoadByID(iGroupID);
				// Access is granted when the group is public or the caller is a member; otherwise
				// null is returned.
				if (g.IsPublic == true || g.IsInGroup(u))
					userArr = btApp.GetGateUsersByRangeAndGroup(iStart, iStop, iGroupID);
			}

			m_logger.Trace("Exit groupArr = {0}", userArr);
			return userArr;
		}

		/// <summary>
		/// Method to return list of users that has been updated after current time-timeSpan, iGroupID = -1 == all users in all visible groups
		/// Beware timeSpan is in seconds, passed on from client
		/// </summary>
		/// <param name="iStart">Start row</param>
		/// <param name="iStop">Stop row</param>
		/// <param name="iTimeSpan">Time span in seconds</param>
		/// <param name="iGroupID">Visible group ID, = -1 == all users in all visible groups</param>
		/// <returns></returns>
		[WebMethod]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public GateUserBag[] FetchGateUsersByRangeTimeSpanAndGroup(int iStart, int iStop, int iTimeSpan, int iGroupID)
		{
			m_logger.Trace("Enter");
		
			User u = m_CurrentSession.User;
			BuddyTrackerApplication btApp = m_getBuddyTrackerApp;
			GateUserBag[] userArr = null;
			if(btApp != null && u != null)
			{
				// The group is loaded and access is checked the same way as in
				// FetchGateUsersByRangeAndGroup before the time span is passed on with the row
				// range.
				Group g = new Group();
				g.LoadByID(iGroupID);
				if (g.IsPublic == true || g.IsInGroup(u))
					userArr = btApp.GetGateUsersByRangeTimeAndGroup(iStart, iStop, iTimeSpan, iGroupID);
			}

			m_logger.Trace("Exit groupArr = {0}", userArr);
			return userArr;
		}
		#endregion

		#region Buddymanagment
		/// <summary>
		/// Used to register a new user by webservice
		/// 
		/// Throws InvalidUsernameException if username has incorrect format
		/// </summary>
		/// <param name="strUsername">New username</param>
		/// <param name="strPassword">New password</param>
		/// <param name="strName">New name</param>
		/// <param name="strSurname">New surname</param>
		/// <param name="strEmail">New email</param>
		/// <param name="bActivate">Whether the account is activated</param>
		[WebMethod(Description="Register a new user")]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public void Register(string strUsername, string strPassword, string strName, string strSurname, string strEmail, bool bActivate)
		{
			// The password is deliberately left out of the trace.
			m_logger.Trace("Enter strUsername = {0}, strName = {1}, strSurname = {2}, strEmail = {3}",
				strUsername, strName, strSurname, strEmail);

			// Register has no AuthExtension and reads no session header, so it can be called
			// anonymously with only an application ID.
			GateUser user = new GateUser();
			user.Username		= strUsername;
			user.Password		= strPassword;
			user.Name			= strName;
			user.Surname		= strSurname;
			user.Email			= strEmail;		
			user.IsActivated	= bActivate;
			// Records the client address the request came from.
			user.SourceAddress	= Context.Request.UserHostAddress;
			// Update runs outside the try and before Register, so an exception from Update reaches
			// the caller without passing through SoapExceptionFactory.
			user.Update();

			try
			{
				m_getBuddyTrackerApp.Register(user);
			}
			catch (InvalidUsernameException ex)
			{
				// Invalid usernames are wrapped without being logged as errors; every other
				// failure is logged first.
				throw SoapExceptionFactory.Create(ex);	
			}
			catch (Exception e)
			{
				m_logger.ErrorException("Registration failed", e);
				throw SoapExceptionFactory.Create(e);
			}
		
			m_logger.Trace("Exit register username = {0}", user.Username);
		}
	
		/// <summary>
		/// Update an existing user-object (if user is invited)
		/// 
		/// Throw ActivationException if account was already activated
		/// </summary>
		/// <param name="iUserID">ID of the invited user</param>
		/// <param name="strUsername">New username</param>
		/// <param name="strPassword">New password</param>
		/// <param name="strName">New name</param>
		/// <param name="strSurname">New surname</param>
		/// <param name="strEmail">New email</param>
		/// <returns>true if ok</returns>
		[WebMethod(Description="Update an existing user (if invited)")]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public bool ActivateAccount(int iUserID, string strUsername, string strPassword, string strName, string strSurname, string strEmail)
		{
			m_logger.Trace("Enter iUserID = {0} strUsername = {1}, strName = {2}, strSurname = {3}, strEmail = {4}",
				iUserID, strUsername, strName, strSurname, strEmail);

			bool ok = false;
			try
			{
				GateUser user = new GateUser();	
				// The account is looked up by ID, and only an account that is not yet activated
				// may be overwritten.
				user.LoadByID(iUserID);

				if (user.IsActivated)
				{
					// This is caught by the general catch below, so it reaches the client logged
					// and wrapped by SoapExceptionFactory.
					throw new ActivationException("Account was already activated");
				}
				else
				{
					user.Username		= strUsername;
					user.Password		= strPassword;
					user.Name			= strName;
					user.Surname		= strSurname;
					user.Email			= strEmail;
					user.IsActivated	= true;
					user.SourceAddress	= Context.Request.UserHostAddress;
					// All fields and the activation flag are saved together in one Update.
					user.Update();

					ok = true;

					m_logger.Info("Activation OK: Username = {0}, Name = {1}, Surname = {2}, Email = {3}",
						strUsername, strName, strSurname, strEmail);
				}
			}
			catch (Exception e)
			{				
				m_logger.ErrorException("Activation fail", e);
				throw SoapExceptionFactory.Create(e);
			}
			m_logger.Trace("Exit register ok = {0}", ok);
			
			// This is true whenever the method returns, since every failure path throws instead.
			return ok;
		}

		[WebMethod(Description="Invite a user by userid address to a group identified by groupID")]
		[AuthExtension]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		public void Invite(int iUserID)
		{
			m_logger.Info("Enter iUserID = {0} SessionIDHeader = {1}", iUserID, SessionIDHeader);

			try
			{								
				// The invited user is loaded by ID and added to the logged-in user's own buddy
				// group.
				GateUser u = new GateUser();
				u.LoadByID(iUserID);
				m_BuddyList.InviteMember(u);
			}
			catch (InviteOwnerException ex)
			{
				m_logger.Info("InviteOwnerError: SessionID = {0}", SessionIDHeader);
				// The fault code, with the request path as actor, lets clients tell an attempt to
				// invite the owner apart from other errors.
				throw new SoapException(ex.Message, new XmlQualifiedName("InviteOwnerError"), HttpContext.Current.Request.Path, ex);
			}	
			catch (InviteMemberException ex)
			{
				m_logger.Info("InviteMemberError: SessionID = {0}", SessionIDHeader);
				throw new SoapException(ex.Message, new XmlQualifiedName("InviteMemberError"), HttpContext.Current.Request.Path, ex);
			} 
			catch (Exception e)
			{
				m_logger.ErrorException(e.Message, e);
				throw SoapExceptionFactory.Create(e);
			}
			m_logger.Trace("Exit SessionIDHeader = {0} ", SessionIDHeader);
		}
	
		[WebMethod(Description="Invite a user by e-mail address")]
		[AuthExtension]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		public void InviteByEmail(string strEmailAddress, string strEmailMessage)
		{
			m_logger.Info("Enter strEmail = {0} strMessage = {1}",strEmailAddress, strEmailMessage);

			try
			{								
				// Invites into the logged-in user's buddy group; the specific catches must stay
				// above catch(Exception), because C# rejects a base-type catch that comes before a
				// derived one.
				m_BuddyList.InviteByEmail(strEmailAddress, strEmailMessage);
			}
			catch (InviteOwnerException ex)
			{
				throw new SoapException(ex.Message, new XmlQualifiedName("InviteOwnerError"), HttpContext.Current.Request.Path, ex);			
			}	
			catch (InviteMemberException ex)
			{
				throw new SoapException(ex.Message, new XmlQualifiedName("InviteMemberError"), HttpContext.Current.Request.Path, ex);			
			}	
			catch(InvitePendingException)
			{
				//Do not mail again					
			}
			catch(SmtpException ex)
			{
				// SMTP and library mail failures both map to the same "MailError" fault code.
				throw new SoapException(ex.Message, new XmlQualifiedName("MailError"), HttpContext.Current.Request.Path, ex);
			}
			catch(MailException ex)
			{
				throw new SoapException(ex.Message, new XmlQualifiedName("MailError"), HttpContext.Current.Request.Path, ex);
			}
			catch(Exception e)
			{
				m_logger.ErrorException(e.Message, e);
				throw SoapExceptionFactory.Create(e);			
			}
			m_logger.Trace("Exit SessionIDHeader = {0} ", SessionIDHeader);
		}

		[WebMethod(Description="Accept an invitation to group with iGroupID")]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public void AcceptInvitationByGroup(int iGroupID)
		{
			m_logger.Trace("Enter iGroupID = {0} SessionIDHeader = {1} ", iGroupID, SessionIDHeader);
			try
			{								
 				// Loads the group by ID and records acceptance for the reloaded logged-in
 				// GateUser.
 				BTBuddyGroup group = new BTBuddyGroup();
				group.LoadByID(iGroupID);			
				
				group.AcceptMembership(m_loggedInGateUser);	
			}
			catch (Exception e)
			{
				m_logger.ErrorException(e.Message, e);
				throw SoapExceptionFactory.Create(e);
			}
			
			// This is reached only when acceptance did not throw.
			m_logger.Info("Accept invitation by group OK: iGroupID = {0} SessionIDHeader = {1} ", iGroupID, SessionIDHeader);

			m_logger.Trace("Exit SessionIDHeader = {0} ", SessionIDHeader);
		}

		[WebMethod(Description="Remove a user from iGroupID, returns the same ID")]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public void DeclineMembershipByGroup(int iGroupID)
		{
			m_logger.Trace("Enter iGroupID = {0} SessionIDHeader = {1} ", iGroupID, SessionIDHeader);
			try
			{								
				BTBuddyGroup group = new BTBuddyGroup();
				// The logged-in user leaves the group given by ID, unlike DeclineMembershipByUser,
				// which works on the caller's own buddy group.
				group.LoadByID(iGroupID);
				
				group.DeclineMembership(m_loggedInGateUser);
		
				m_logger.Info("Decline membership OK: GroupToDeclineFrom = {0}, User = {1}", iGroupID, m_loggedInGateUser.Username);	

			}
			catch (Exception e)
			{
				m_logger.ErrorException(e.Message, e);
				throw SoapExceptionFactory.Create(e);
			}
	
			m_logger.Trace("Exit SessionIDHeader = {0} ", SessionIDHeader);
		}

		[WebMethod(Description="Remove user with iUserID from the current logged in users buddylist")]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public void DeclineMembershipByUser(int iUserID)
		{
			m_logger.Trace("Enter iUserID = {0} SessionIDHeader = {1} ", iUserID, SessionIDHeader);
			try
			{								
				GateUser userToDecline = new GateUser();
				userToDecline.LoadByID(iUserID);
				
				// Removes the given user from the group owned by the logged-in user.
				m_BuddyList.RemoveUserFromGroup(userToDecline);
				
				m_logger.Info("Decline membership OK: UserToDecline = {0},  User = {1}", userToDecline.Username, m_loggedInGateUser.Username);
			}
			catch (Exception e)
			{
				m_logger.ErrorException(e.Message, e);
				throw SoapExceptionFactory.Create(e);
			}
			
			m_logger.Trace("Exit SessionIDHeader = {0} ", SessionIDHeader);
		}
		#endregion
		
		#region Buddy search
		[WebMethod(Description="Search users by part of username")]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public DataSet SearchUsersByUsername(string strSearchString)
		{
			DataSet ds = null;
			try
			{				
				// A null result or a DataSet without tables makes the next lines throw, and that
				// exception is wrapped like any other failure.
				ds = m_getBuddyTrackerApp.SearchUserByUsername(strSearchString);

				//For security reasons do not export passwords
				if (ds.Tables[0].Columns.Contains("password"))
				{
					// Only the first table is stripped of its password column; any further tables
					// are returned unchanged.
					ds.Tables[0].Columns.Remove("password");
				}
			}
			catch (Exception e)
			{
				throw SoapExceptionFactory.Create(e);
			}

			return ds;
		}

		[WebMethod(Description="Search users by part of username or email")]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public DataSet Search(string strSearchString)
		{
			DataSet ds = null;
			try
			{				
				// Matches part of a username or an email address, with the same password stripping
				// as SearchUsersByUsername.
				ds = m_getBuddyTrackerApp.SearchUser(strSearchString);

				//For security reasons do not export passwords
				if (ds.Tables[0].Columns.Contains("password"))
				{
					ds.Tables[0].Columns.Remove("password");
				}
			}
			catch (Exception e)
			{
				throw SoapExceptionFactory.Create(e);
			}

			return ds;
		}

		[WebMethod(Description="Search users by exakt match of username or email")]
		[AuthExtension]
		[SoapHeader("SessionIDHeader", Direction=SoapHeaderDirection.In)]
		[SoapHeader("ApplicationIDHeader", Direction=SoapHeaderDirection.In)]
		public DataSet SearchExactMatch(string strSearchString)
		{
			DataSet ds = null;
			try
			{				
				// Requires an exact username or email match; the password column is stripped in
				// the same way.
				ds = m_getBuddyTrackerApp.SearchUserExactMatch(strSearchString);

				//For security reasons do not export passwords
				if (ds.Tables[0].Columns.Contains("password"))
				{
					ds.Tables[0].Columns.Remove("password");
				}
			}
			catch (Exception e)
			{
				throw SoapExceptionFactory.Create(e);
			}

			return ds;
		}
		#endregion

		#region Private variables, properties & methods
		/// <summary>
		/// One static logger is shared by all instances of this class.
		/// </summary>
		private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Registers eight business object types with BOBase; it is called only when the session is
		/// loaded from the header, not when it comes from ASP.NET session state.
		/// </summary>
		private void m_RegisterBOTypes()
		{
			BOBase.RegisterBOType(typeof(User));
			BOBase.RegisterBOType(typeof(GateUser));
			BOBase.RegisterBOType(typeof(BuddyGroup));
			BOBase.RegisterBOType(typeof(Group));
			BOBase.RegisterBOType(typeof(GateGroup));
			BOBase.RegisterBOType(typeof(AdministratorGroup));
			BOBase.RegisterBOType(typeof(VehicleGroup));
			BOBase.RegisterBOType(typeof(BTBuddyGroup));
		}

		/// <summary>
		/// The session comes from ASP.NET session state under "CurrentSession" when that is
		/// available, otherwise from the decrypted SessionIDHeader, and it is cached in
		/// m_sessCurrentSession only for this instance.
		/// </summary>
		private Session m_CurrentSession
		{
			get
			{
				if (m_sessCurrentSession == null)
				{
					if(Session != null && Session["CurrentSession"] != null)
					{
						m_sessCurrentSession = (Session)Session["CurrentSession"];
					}
					else
					{
						m_sessCurrentSession = new Session();
						
						// A null SessionIDHeader makes this line throw, which methods that need a
						// session pass on to the caller.
						m_sessCurrentSession.Load(DAOBase.DecryptID(SessionIDHeader.SessionID));
						m_RegisterBOTypes();
					}
				}
				return m_sessCurrentSession;
			}
		}

		GateUser m_guLogedInOwner = null;
		/// <summary>
		/// Loads a separate GateUser by the session user's ID, so its changes are not mirrored in
		/// m_CurrentSession.User.
		/// </summary>
		private GateUser m_loggedInGateUser
		{
			get
			{
				if (m_guLogedInOwner == null)
				{
					m_guLogedInOwner = new GateUser();
					m_guLogedInOwner.LoadByID(m_CurrentSession.User.ID);
				}
				return m_guLogedInOwner;
			}
		}
		
		BTBuddyGroup m_bgBuddyList = null;
		/// <summary>
		/// The group owned by the logged-in user; its first use loads the session, the user and the
		/// application, in that order.
		/// </summary>
		private BTBuddyGroup m_BuddyList
		{
			get
			{
				if (m_bgBuddyList == null)
				{
					m_bgBuddyList = new BTBuddyGroup();
					m_bgBuddyList.LoadByOwner(m_loggedInGateUser, m_getBuddyTrackerApp);
				}
				return m_bgBuddyList;
			}
		}

		Session m_sessCurrentSession = null;
		/// <summary>
		/// Local variables named btApp in the fetch methods shadow this field.
		/// </summary>
		BuddyTrackerApplication btApp = null;
		private BuddyTrackerApplication m_getBuddyTrackerApp
		{
			get
			{
				if (btApp == null)
				{
					try
					{
						btApp = new BuddyTrackerApplication();
						// For example, an ApplicationID of "abc" makes int.Parse throw a
						// FormatException, which the catch turns into a SoapException.
						btApp.LoadByID(int.Parse(ApplicationIDHeader.ApplicationID));
					}
					catch (Exception ex)
					{
						m_logger.ErrorException("Unable to load application.", ex);
						// The field is reset to null so that the next access retries the load
						// instead of returning a half-loaded object.
						btApp = null;
						throw SoapExceptionFactory.Create(ex);
					}
				}
				return btApp;
			}
		}
		#endregion
	}
}
