using System.Web;

namespace WelmeRel.BuddyTracker.WebUI
{
    /// <summary>
    /// Identifies the current sub page
    /// </summary>
    public enum CurrentWelmeRelSubPage
    {
        /// <summary>
        /// Home
        /// </summary>
        Home,
        /// <summary>
        /// Group Browser
        /// </summary>
        GroupBrowser,
        /// <summary>
        /// Preferences
        /// </summary>
        Preferences,
        /// <summary>
        /// Invite
        /// </summary>
        Invite,
        /// <summary>
        /// Public Group
        /// </summary>
        PublicGroup,
        /// <summary>
        /// Admin
        /// </summary>
        Admin
    }
}
