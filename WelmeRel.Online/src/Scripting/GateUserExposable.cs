/*
 * Exposes a user to scripts. It can be built from either of two bag types, and both pass the
 * current session's application ID to the base class. It adds a track-point wrapper that is
 * created on first access from the base's user and global, then cached. Later reads return the
 * same wrapper object.
 */
using System;
using Jint.Native;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Net;
using Privitix.Geo;

namespace WelmeRel.Online.Scripting
{
	[EditorDescription("user object")]
	public class GateUserExposable : UserWithFieldsExposable
    {
    	#region Member declarations
        /// <summary>
        /// Stays null until trackPoint is first read.
        /// </summary>
        private TrackPointExposable m_trackPointExposable;
        #endregion

		#region Constructors
		/// <summary>
		/// The base constructor receives global before this null check runs.
		/// </summary>
		public GateUserExposable(UserDataBag udb, IGlobal global)
			: base(udb, Privitix.Directory.Session.CurrentSession.ApplicationID, global)
		{
			if (global == null)
				throw new ArgumentNullException("global");			
		}
		public GateUserExposable(GateUserBag bag, IGlobal global)
			: base(bag, Privitix.Directory.Session.CurrentSession.ApplicationID, global)
		{
			if (global == null)
				throw new ArgumentNullException("global");			
		}
		#endregion
		
		#region Public properties
        /// <summary>
        /// Gets the track point.
        /// </summary>
        [EditorDescription("The last reported track point for this user.")]
        [CustomEditorInputElement(EditorInputElement.None)]
        public TrackPointExposable trackPoint
        {
            get
            {
                if (m_trackPointExposable == null)
                {
					// Wraps whatever track point the base user holds at first access. Later reads
					// reuse that same wrapper and do not fetch the track point again.
					m_trackPointExposable = new TrackPointExposable(m_global, _user.TrackPoint);
                }
                return m_trackPointExposable;
            }
        }
		#endregion
    }
}
