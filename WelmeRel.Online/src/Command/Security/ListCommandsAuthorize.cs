/*
 * Decides whether a session may list a device's commands. When only an ID was given, it loads the
 * device on the first call. As a side effect it records whether special commands should be hidden
 * from the list.
 */
using WelmeRel.Online.Directory;
using Privitix.Directory;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Command.Security {
    public class ListCommandsAuthorize : AuthorizeOperation {
        private int m_iDeviceID = 0;
        private Device m_dev = null;
        private bool m_bExcludeSpecial = false;

        public ListCommandsAuthorize( Device dev ) {
            m_dev = dev;
        }

        public ListCommandsAuthorize( int iDeviceID ) {
            m_iDeviceID = iDeviceID;
        }

        /// <summary>
        /// Authorizes the specified session.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        public override bool Authorize( Session session ) {
            bool bAuthorized = false;

            if ( m_dev == null ) {
                m_dev = new Device();
                m_dev.LoadByID( m_iDeviceID );
            }

            // A session with ApplicationID 0 is refused, and ExcludeSpecial keeps its earlier
            // value.
            if ( session.ApplicationID != 0 ) {
                bool bUserIsInApp = session.Application.BOType == "WelmeRel.SiteAdminApplication.SiteAdminApplication" ||
                    ( session.CheckUserLevelAccess( m_dev.DeviceOwnerID ) && session.Application.IsInApplication( m_dev.DeviceOwnerID ) );

                // Listing needs site-admin or owner membership plus any one of three execute
                // privileges. Special commands stay in the list only for holders of
                // _ExecuteSpecialCommandAll or _ExecuteCommandsInTag.
                bool bExecuteSpecialOrHtag = session.CheckApplicationPrivilege( "_ExecuteSpecialCommandAll" ) || session.CheckApplicationPrivilege( "_ExecuteCommandsInTag" );
                bAuthorized = bUserIsInApp && ( bExecuteSpecialOrHtag || session.CheckApplicationPrivilege( "_ExecuteCommandAll" ) );

                m_bExcludeSpecial = !bExecuteSpecialOrHtag;
            }

            return bAuthorized;
        }

        /// <summary>
        /// Meaningful only after Authorize has run; before that it is false.
        /// </summary>
        public bool ExcludeSpecial {
            get {
                return m_bExcludeSpecial;
            }
        }
    }
}
