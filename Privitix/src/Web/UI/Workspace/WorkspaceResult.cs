/*
 * Immutable value type pairing a user id and an application id with the workspaces found for them,
 * serialized as "workspaceResult" with userid, appid and workspaces. A default instance holds
 * zeros and a null list.
 */
using System.Collections.Generic;
using Privitix.Serialization;

namespace Privitix.Web.UI.Workspace
{
    [ Serialize( "workspaceResult" ) ]
    public struct WorkspaceResult
    {        
        private readonly int m_iUserID;
        private readonly int m_iApplicationID;
        private readonly List<Workspace> m_lstWorkspaces;

        public WorkspaceResult(int iUserID, int iApplicationID, List<Workspace> lstWorkspaces)
        {
            m_iUserID = iUserID;
            m_iApplicationID = iApplicationID;
            // The list reference is stored as given, so later changes by the caller show through
            // Workspaces.
            m_lstWorkspaces = lstWorkspaces;

        }

        [Serialize(Name="userid")]
        public int UserID
        {
            get { return m_iUserID; }
        }

        [Serialize(Name="appid")]
        public int ApplicationID
        {
            get { return m_iApplicationID; }
        }

        [Serialize(Name="workspaces")]
        public List<Workspace> Workspaces
        {
            get { return m_lstWorkspaces; }
        }
    }
}
