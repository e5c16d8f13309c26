using System;

namespace WelmeRel.WebControls
{
	public delegate void LoginControlEventHandler(object sender, LoginEventArgs e);

	/// <summary>
	/// Used by the LoginControl to chose the type of application that we are running.
	/// </summary>
	public enum ApplicationType
	{
        /// <summary>
        /// Obsolete.
        /// </summary>
        [Obsolete("BuddyTracker is dead")]
		BuddyTracker,
		/// <summary>
		/// Undefined is last, so the existing members keep their numeric values as long as nothing
		/// is inserted before it.
		/// </summary>
		VehicleTracker,
		SiteAdmin,
		SignUp,
		Undefined
	}	
}
