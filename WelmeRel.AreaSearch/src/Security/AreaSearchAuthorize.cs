using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Directory.Security;
using NLog;
using WelmeRel.Online.Directory;

namespace WelmeRel.AreaSearch.Security
{
	/// <summary>
	/// Used to authorize the AreaSearch query to be created and performed.
	/// </summary>
	public abstract class AreaSearchAuthorize
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Performs a privilege and role based authorization control.
		/// </summary>
		/// <exception cref="Privitix.Directory.Security.AuthorizationException">Thrown if user is not authorized.</exception>
		public static void CheckAreaSearchPrivilege()
		{
			// Creating or running a search requires the application-level "_AreaSearch" privilege,
			// independent of any view.
			if (!Session.CurrentSession.CheckApplicationPrivilege("_AreaSearch"))
			{
				m_nlog.Error("Error insufficient rights for user {0} to perform AreaSearch in application {1}.",
					Session.CurrentSession.UserID,
					Session.CurrentSession.ApplicationID);
				throw new AuthorizationException("You are not authorized to perform AreaSearch",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
		}

		/// <summary>
		/// Checks that the user is authorized and that the view can be used.
		/// </summary>
		/// <param name="iViewId">The view id to check.</param>
		/// <exception cref="Privitix.Directory.Security.AuthorizationException">Thrown if user is not authorized.</exception>
		public static void CheckViewPrivilege(int iViewId)
		{
			// The view check runs first, so view 0 must also pass "_ReadViews" before the special
			// case below applies.
			if (!Session.CurrentSession.CheckApplicationPrivilege("_ReadViews", iViewId))
			{
				m_nlog.Error("Error insufficient rights for user {0} to perform AreaSearch in view {1}.",
					Session.CurrentSession.UserID,
					iViewId);
				throw new AuthorizationException("You are not authorized to perform AreaSearch in this view",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
			// View 0 is accepted only when the application has no views at all.
			if (iViewId == 0)
			{
				// Oops, this is not allowed in views. The user don't even know which devices he's seeing,
				// and worst of all, the devices that the user does see might change, so the search
				// could get different results from one query to another. 
				ViewReader viewIdQuery = new ViewReader();
				// Every view in the application is loaded just to count them.
				List<View> views = new List<View>(viewIdQuery.GetByApplication(Session.CurrentSession.ApplicationID));
				if (views.Count > 0) {
					m_nlog.Error("Performing AreaSearch in view 0 is not allowed when other views exist.");
					throw new AuthorizationException("Performing AreaSearch in view 0 is not allowed when other views exist.",
						AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
				}
			}
		}

		/// <summary>
		/// Checks that the user owns a query.
		/// </summary>
		/// <param name="iQueryOwnerUserId">The query user id to check.</param>
		/// <exception cref="Privitix.Directory.Security.AuthorizationException">Thrown if user is not authorized.</exception>
		public static void CheckUserId(int iQueryOwnerUserId)
		{
			// Only the user who created a query may access it; an administrator receives no
			// exception.
			if (Session.CurrentSession.UserID != iQueryOwnerUserId)
			{
				m_nlog.Error("Error user {0} does not own AreaSearch query.",
					Session.CurrentSession.UserID);
				throw new AuthorizationException("You are not the owner of this AreaSearch query",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
		}

		/// <summary>
		/// Checks that the app id is correct.
		/// </summary>
		/// <param name="iQueryAppId">The query application id to check.</param>
		/// <exception cref="Privitix.Directory.Security.AuthorizationException">Thrown if app id is not authorized.</exception>
		public static void CheckAppId(int iQueryAppId)
		{
			// This works together with CheckUserId, so a query stays bound to both its owner and
			// the application it was created in.
			if (Session.CurrentSession.ApplicationID != iQueryAppId)
			{
				m_nlog.Error("Error AreaSearch query was not created in application {0}.",
					Session.CurrentSession.ApplicationID);
				throw new AuthorizationException("This is not the application that created this AreaSearch query",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
		}
	}
}
