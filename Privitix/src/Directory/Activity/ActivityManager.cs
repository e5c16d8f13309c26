namespace Privitix.Directory.Activity
{
	/// <summary>
	/// Used to register activity for users.
	/// </summary>
	public class ActivityManager
	{
		/// <summary>
		/// Validates session.
		/// </summary>
		/// <returns>Returns true if validated.</returns>
		private bool ValidateSession(Session session)
		{
			// An application ID of 0 means no application, and no activity is registered for it.
			if (session == null || session.ApplicationID == 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Registers activity for current session (applicationID will be retaken from global state).
		/// </summary>
		/// <param name="interfaceType">the type of interface that user activity was registered with.</param>
		/// <param name="options">flags that determine activity options.</param>
		public void Register(InterfaceType interfaceType, ActivityOptions options)
		{
			Session session;

			// Without a current session nothing is registered and no error is raised.
			if (Privitix.Directory.Session.TryGetCurrentSession(out session))
			{
				Register(interfaceType, options, session);
			}

		}

		/// <summary>
		/// Registers activity for the given session.
		/// </summary>
		/// <param name="interfaceType">the type of interface that user activity was registered with.</param>
		/// <param name="options">flags that determine activity options.</param>
		/// <param name="session">the session to register activity for.</param>
		public void Register(InterfaceType interfaceType, ActivityOptions options, Session session)
		{

			if (!ValidateSession(session))
			{
				return;
			}

			ActivityCache.Key key = new ActivityCache.Key(session.ID, session.SourceAddress, session.ApplicationID, interfaceType);

			// Logout takes precedence over Login when both flags are set.
			if ((options & ActivityOptions.Logout) != 0)
			{
				// Logout
				ActivityCache.RegisterLogout(key, options);
			}
			else if ((options & ActivityOptions.Login) != 0 || !ActivityCache.CheckForRecentUpdate(key))
			{
				// Login or Registration
				ActivityCache.RegisterThroughCache(key, options);
			}
		}

	}


}
