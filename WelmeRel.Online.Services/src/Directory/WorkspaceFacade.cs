/*
 * Manages saved workspaces for one session ID: it lists the ones the user may use, creates or
 * updates one, and deletes one. Every method resolves the session from the application ID and then
 * works with sess.UserID and sess.Application.ID. Updates and deletes load the stored record,
 * reject records of another application, and then ask WorkspaceAuthorize whether the session may
 * make the change. Only after those checks do they write and commit inside an AutoTransaction.
 */
using System.Collections.Generic;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Web.UI.Workspace;
using Privitix.Web.UI.Workspace.Security;
using Privitix.Web.Services;

namespace WelmeRel.Online.Services.Directory
{
	using AuthorizationException = Privitix.Directory.Security.AuthorizationException;
	public class WorkspaceFacade : ServiceFacadeBase
	{
	    private readonly int _iSessionID;

        /// <summary>
        /// Keeps a shared workspace only where _UseSharedWorkspace is granted on that workspace's
        /// ID, and a private one only when the session user owns it. The result carries the
        /// session's user and application IDs, not the arguments.
        /// </summary>
        public WorkspaceResult GetWorkspaces(int iApplicationID, int iUserID)
		{
			Session sess = GetSession(iApplicationID);
			var wkspace_mine = new List<Workspace>();
			var reader = new AuthorizedReader<Workspace>();
	
			WorkspaceReader workspaceReader = new WorkspaceReader();
			var workspaces = workspaceReader.GetByUserAndApplication(sess.UserID, sess.Application.ID).ToList();
			foreach (Workspace workspace in workspaces)
			{
				if (workspace.Shared && sess.CheckApplicationPrivilege("_UseSharedWorkspace", workspace.ID))
				{
					wkspace_mine.Add(workspace);
				}
				else if (!workspace.Shared && workspace.OwnerID == sess.UserID)
				{
					wkspace_mine.Add(workspace);
				}
			}

		    return new WorkspaceResult(sess.UserID, sess.Application.ID, wkspace_mine);
		}
		
		/// <summary>
		/// A non-zero iWorkspaceid updates a stored workspace, while 0 creates one owned by the
		/// session user. The saved workspace's ID is returned; -1 is only the starting value, since
		/// every failing path throws.
		/// </summary>
		public int SaveWorkspace(int iApplicationID, int iUserID, int iWorkspaceid, string strName,
			string strState, bool bShared)
		{	
			int retval = -1;
			Session sess = GetSession(iApplicationID);
			
			if (iWorkspaceid != 0)
			{
                using (var atran = new AutoTransaction())
                {
                    var writer = new WorkspaceWriter();
                    writer.LoadByID(iWorkspaceid);

                    // Workspaces of another application are rejected before any permission check.
                    if (sess.Application.ID != writer.ApplicationID)
                    {
                        throw new AuthorizationException("You can not save a workspace from another application.", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                    }

                    bool isOwner = writer.OwnerID == sess.UserID;
                    // Authorization is checked both for the stored sharing state and for the
                    // requested one. Switching a workspace between shared and private therefore
                    // needs rights covering both states, while ownership stays as stored.
                    var currentOperation = new WorkspaceAuthorize(bShared: writer.Shared, bIsOwner: isOwner);
                    var workspaceOperation = new WorkspaceAuthorize(bShared: bShared, bIsOwner: isOwner);
                    if (!currentOperation.Authorize(sess) || !workspaceOperation.Authorize(sess))
                    {
                        throw new AuthorizationException("You have insufficient rights to edit workspace", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                    }

                    writer.Name = strName;
                    writer.State = strState;
                    writer.Shared = bShared;
                    writer.Update();

                    atran.Commit();
                    retval = writer.ID;
                }
			}
			else // Create new workspace
			{
				// A new workspace is checked as owned by the caller, so only the requested sharing
				// state decides.
				WorkspaceAuthorize workspaceOperation = new WorkspaceAuthorize(bShared: bShared, bIsOwner: true);
				if (!workspaceOperation.Authorize(sess))
				{
                    throw new AuthorizationException("You have insufficient rights to publish workspace", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
				}
				
				using (AutoTransaction atran = new AutoTransaction())
				{
					var writer = new WorkspaceWriter();
					writer.Name = strName;
					writer.State = strState;
					writer.Shared = bShared;
					// Application and owner come from the session, not from the arguments.
					writer.ApplicationID = sess.Application.ID;
					writer.OwnerID = sess.UserID;
		
					writer.Update();
		
					atran.Commit();
					retval = writer.ID;
				}
			}
			return retval;
		}

        /// <summary>
        /// Returns true once the removal is committed; denial and load failures throw instead of
        /// returning false.
        /// </summary>
        public bool DeleteWorkspace(int iApplicationID, int iUserID, int iWorkspaceid)
		{
			var retval = false;
			Session sess = GetSession(iApplicationID);
		
			using (AutoTransaction atran = new AutoTransaction())
			{
				WorkspaceWriter writer = new WorkspaceWriter();
				writer.LoadByID(iWorkspaceid);

                if (sess.Application.ID != writer.ApplicationID)
                {
                    throw new AuthorizationException("You can not delete a workspace from another application.", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }

				// Uses the Delete action with the stored sharing flag and whether the session user
				// is the stored owner.
				WorkspaceAuthorize workspaceOperation = new WorkspaceAuthorize(writer.Shared, bIsOwner: writer.OwnerID == sess.UserID, operation: WorkspaceAuthorize.Action.Delete);
				if (!workspaceOperation.Authorize(sess))
				{
                    throw new AuthorizationException("You have insufficient rights to delete workspace.", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
				}
				
				writer.Remove();
				writer.Update();
				
				atran.Commit();
				retval = true;
			}
			return retval;
		}

        protected override int GetSessionID
        {
            get { return _iSessionID; }
        }

        public WorkspaceFacade(int iSessionID)
        {
            _iSessionID = iSessionID;
        }
	}
}
