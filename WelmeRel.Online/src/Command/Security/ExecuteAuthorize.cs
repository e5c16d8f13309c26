using WelmeRel.Online.Directory;
using Privitix.Directory;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Command.Security {
    /// <summary>
    /// Authorization used to determine execution of a command based on 
    /// the device and command name.
    /// </summary>
    public class ExecuteAuthorize : AuthorizeOperation {
        private int m_iDeviceID = 0;
        private string m_strCommandName = null;
        private bool m_bSimple = false;

        /// <summary>
        /// Standard authorization constructor.
        /// </summary>
        /// <param name="iDeviceID">ID of the device.</param>
        /// <param name="strCommandName">Name of the command.</param>
        public ExecuteAuthorize(int iDeviceID, string strCommandName) : this(iDeviceID, strCommandName, false) { }

        /// <summary>
        /// Standard authorization constructor.
        /// </summary>
        /// <param name="iDeviceID">ID of the device.</param>
        /// <param name="strCommandName">Name of the command.</param>
        public ExecuteAuthorize( int iDeviceID, string strCommandName, bool bSimple ) {

            m_iDeviceID = iDeviceID;

            // Cut off meta-data.
            int imdInd = strCommandName.IndexOf( '(' );
            if ( imdInd != -1 ) {
                strCommandName = strCommandName.Substring( 0, imdInd );
            }

            m_strCommandName = strCommandName;
            m_bSimple = bSimple;
        }

        /// <summary>
        /// Authorizes the specified session.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        public override bool Authorize( Session session ) {
            bool bAuthorized = false;

            // A device ID of zero or less, or no application, always denies.
            if ( m_iDeviceID > 0 && session.ApplicationID != 0 ) {
                Device dev = new Device();
                dev.LoadByID( m_iDeviceID );

                // The site admin application bypasses the owner and application checks.
                bool bUserIsInApp = session.Application.BOType == "WelmeRel.SiteAdminApplication.SiteAdminApplication" ||
                    ( session.CheckUserLevelAccess( dev.DeviceOwnerID ) && session.Application.IsInApplication( dev.DeviceOwnerID ) );

                // if in front end do not check the command
                if ( m_bSimple == false ) {
                    GateCmdReader cmdDAO = new GateCmdReader();
                    GateCmd cmd = cmdDAO.GetByDeviceDefinitionAndName( dev.DeviceDefinitionID, m_strCommandName );

                    if ( cmd != null ) {
                        bool bIsIncludedTagOk = false;
                        if ( session.CheckApplicationPrivilege( "_ExecuteCommandsInTag" ) ) {
                            // Check if the the command is in one of the user's htags.
                            CommandTagReader tagReader = new CommandTagReader();
                            var tags = tagReader.GetByApplication(session.ApplicationID);
                            foreach ( CommandTag tag in tags ) {
                                var bAccess = session.CheckApplicationPrivilege("_ExecuteCommandsInTag", tag.ID);
                                if ( bAccess ) {
                                    for ( int i = 0; i < tag.CommandIDs.Count; i++ ) {
                                        // Checks the whole list, so the surrounding loop adds no
                                        // per-index effect.
                                        if ( tag.CommandIDs.Contains( cmd.ID ) ) {
                                            bIsIncludedTagOk = true;
                                            break;
                                        }
                                    }
                                }
                                if ( bIsIncludedTagOk ) {
                                    break; // We found the tag that has access and includes the command.
                                }
                            }
                        }

                        // Special commands need either the special-all privilege or a tag that
                        // grants the command. The plain command-all privilege is not enough.
                        if ( cmd.Special ) {
                            if ( session.CheckApplicationPrivilege( "_ExecuteSpecialCommandAll" ) == true ) {
                                bAuthorized = bUserIsInApp; // Can see all devices
                            } else {
                                bAuthorized = bUserIsInApp && bIsIncludedTagOk;
                            }
                        } else {
                            if ( session.CheckApplicationPrivilege( "_ExecuteCommandAll" ) == true ) {
                                bAuthorized = bUserIsInApp; // Can see all devices.
                            } else {
                                bAuthorized = bUserIsInApp && bIsIncludedTagOk;
                            }
                        }
                    } else {
                        string strType = m_strCommandName != null ? "The command " + m_strCommandName + " was not found for the device definition" : "The command was not found for the device definition";
                        // An unknown command name throws instead of returning false.
                        throw new CommandNotFoundException(strType, CommandNotFoundException.PredefinedLangKeys.EX_COMMANDNOTFOUNDFORDEVICEDEFINITIONEXCEPTION);
                    }
                } else {
                    // In simple mode, the command itself is not looked up. The command-all
                    // privilege is required.
                    bAuthorized = bUserIsInApp && session.CheckApplicationPrivilege( "_ExecuteCommandAll" );
                }
            }
            return bAuthorized;
        }
    }
}
