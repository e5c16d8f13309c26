/*
 * Decides whether a session may act on a workspace, given whether it is shared, whether the
 * session's user owns it, and the action, which defaults to Edit. A shared workspace needs
 * _EditSharedWorkspace for Edit or _DeleteSharedWorkspace for Delete, whether or not the user owns
 * it. A private workspace is allowed only for its owner holding _EditPrivateWorkspace, and a
 * non-owner is always refused.
 */
using System;
using Privitix.Directory;

namespace Privitix.Web.UI.Workspace.Security
{
    /// <summary>
    /// Checks if session can operate on workspace.
    /// </summary>
    public class WorkspaceAuthorize : Privitix.Directory.Security.AuthorizeOperation
    {
        private bool m_bShared;
        private bool m_bIsOwner;
        /// <summary>
        /// Used by the first two constructors, which never set the action.
        /// </summary>
        private Action m_action = Action.Edit;

        /// <summary>
        /// Ownership stays false here, so only a shared workspace can pass.
        /// </summary>
        public WorkspaceAuthorize( bool bShared )
        {
            m_bShared = bShared;
        }

        public WorkspaceAuthorize(bool bShared, bool bIsOwner)
        {
            m_bShared = bShared;
            m_bIsOwner = bIsOwner;
        }

        public WorkspaceAuthorize(bool bShared, bool bIsOwner, Action operation)
            :this(bShared, bIsOwner)
        {
            m_action = operation;
        }

        /// <summary>
        /// For a private workspace the action is not checked: an owner holding
        /// _EditPrivateWorkspace who asks for Delete is still allowed.
        /// </summary>
        public override bool Authorize(Session session)
        {
            bool bIsAuthorized = false;
            if (m_bIsOwner)
            {
                if (m_bShared)
                {
                    bIsAuthorized = m_AuthorizeSharedWorkspace(session, m_action);
                }
                else
                {
                    if (session.CheckApplicationPrivilege("_EditPrivateWorkspace"))
                    {
                        bIsAuthorized = true;
                    }
                }
            }
            else // Not owner
            {
                if (m_bShared)
                {
                    bIsAuthorized = m_AuthorizeSharedWorkspace(session, m_action);
                }
            }

            return bIsAuthorized;
        }

        /// <summary>
        /// Returns true only when the privilege matching the action is held; holding the Edit
        /// privilege does not grant Delete, and the reverse holds as well.
        /// </summary>
        private bool m_AuthorizeSharedWorkspace(Session session, Action action)
        {
            bool bIsAuthorized = false;
            if (action == Action.Edit && session.CheckApplicationPrivilege("_EditSharedWorkspace"))
            {
                bIsAuthorized = true;
            }
            else if (action == Action.Delete && session.CheckApplicationPrivilege("_DeleteSharedWorkspace"))
            {
                bIsAuthorized = true;
            }
            return bIsAuthorized;
        }

        public enum Action
        {
            Edit,
            Delete
        }
    }
}
