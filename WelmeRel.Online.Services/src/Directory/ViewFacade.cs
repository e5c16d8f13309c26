/*
 * Serves view operations for one session ID: listing, fetching one, saving and removing the views
 * of an application. Each method first gets the session for the application and checks the
 * _ReadViews or _EditViews privilege before reading or writing. Saves and removals run inside an
 * AutoTransaction that is committed only after the update. On failure they log the inputs and the
 * exception and rethrow, leaving the transaction uncommitted.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.Web.Services;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.Online;
using NLog;
using Privitix.Directory;

namespace WelmeRel.Online.Services.Directory
{ 
	using AuthorizationException = Privitix.Directory.Security.AuthorizationException;
	public class ViewFacade : ServiceFacadeBase
	{
        private readonly int _iSessionID;		
		
		public ViewFacade(int iSessionID)
		{
		    _iSessionID = iSessionID;
		}

        protected override int GetSessionID
        {
            get { return _iSessionID; }
        }

        /// <summary>
        /// With _EditViews every view of the application is returned; with only _ReadViews, just
        /// the views for which that privilege is granted on the view's own ID; with neither,
        /// AuthorizationException. The result is sorted by name with string.CompareTo, which
        /// compares by culture, before wrapping.
        /// </summary>
        public List<ViewDetailsBag> GetViews(int iApplicationID)
		{
			Session session = GetSession(iApplicationID);
			bool bReadAuthorized = session.CheckApplicationPrivilege("_ReadViews");
			bool bWriteAuthorized = session.CheckApplicationPrivilege("_EditViews");
			if (!bWriteAuthorized && !bReadAuthorized) throw new AuthorizationException("You have insufficient rights to get views.", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			var returnList = new List<View>();
			ViewStore store = ViewStore.GetSingleton();
			var unauthorizedFilteredList  = store.Get(iApplicationID);
			
			foreach(View view in unauthorizedFilteredList)
			{
				if (bWriteAuthorized || (bReadAuthorized && session.CheckApplicationPrivilege("_ReadViews", view.ID)))
				{
					returnList.Add(view);	
				}
			}
			returnList.Sort((View left, View right) => left.Name.CompareTo(right.Name));
			var viewBags = returnList.ConvertAll(_view => new ViewDetailsBag(_view));
			
			return viewBags;
		}

        public ViewDetailsBag GetViewByID(int iApplicationID, int iViewID)
		{
			Session session = GetSession(iApplicationID);
			// Either _ReadViews on this view or application-wide _EditViews is enough to read it.
			bool bReadAuthorized = session.CheckApplicationPrivilege("_ReadViews", iViewID);
			if (!session.CheckApplicationPrivilege("_EditViews") && !bReadAuthorized) throw new AuthorizationException("You have insufficient rights to get view.", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			ViewReader reader = new ViewReader();
			// The loaded view is passed through session.FilterByApplication keyed on its
			// ApplicationID; an empty result raises the does-not-exist exception.
			List<View> elements = new List<View>(session.FilterByApplication(reader.GetByID(new List<int> { iViewID }), view => view.ApplicationID));
			if (elements.Count == 0)
			{
				throw new Exception(string.Format("View with id: {0} does not exist", iViewID));
			}
			ViewDetailsBag viewBag = new ViewDetailsBag(elements[0]);
			return viewBag;
		}

        /// <summary>
        /// An ID above 0 updates a stored view after checking that it exists and belongs to the
        /// session's application; 0 or a negative ID creates a new view. The name, description,
        /// filters and application are overwritten from the arguments, and the tag list is
        /// replaced.
        /// </summary>
        public void SaveView(int iApplicationID, ViewDetailsBag viewBag)
		{
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges("_EditViews");

			ViewWriter writer = new ViewWriter();
			try
			{
                using (AutoTransaction at = new AutoTransaction())
				{
					if (viewBag.ID > 0)
					{
						writer.LoadByID(viewBag.ID);
						m_AssertItemFound(writer);
						session.AssertApplicationID(writer);
					}
					writer.Name = viewBag.Name;
					writer.ApplicationID = iApplicationID;
					writer.Description = viewBag.Description;
					writer.MatchAllTags = viewBag.MatchAllTags;
					writer.StatusFilter = viewBag.StatusFilter;
					writer.TagIDs.Clear();
					List<int> incomingTagIDs = viewBag.TagIDs != null ? new List<int>(viewBag.TagIDs) : new List<int>();
					UserTagStore userTagStore = UserTagStore.GetInstance();
					UserTag[] userTags = userTagStore.Get(iApplicationID);
					// Iterating the application's own tags, not the incoming IDs, drops unknown
					// IDs and repeats; e.g. incoming {3, 3, 99} with tags {3, 5} stores {3}. A
					// null TagIDs list clears all tags.
					foreach (var userTag in userTags)
					{
						if (incomingTagIDs.Contains(userTag.ID))
						{
							writer.TagIDs.Add(userTag.ID);
						}
					}
					writer.Update();
					at.Commit();
				}
			}
			catch (Exception ex)
			{
				m_nlog.Error("Could not save View: ApplicationID = {0}, ViewBag.ID = {1}, ViewBag.Name = {2}, ViewBag.Description = {3}",
							iApplicationID, viewBag.ID,
							viewBag.Name, viewBag.Description);
				
				m_nlog.ErrorException(ex.Message, ex);

				throw ex;
			}
		}

        /// <summary>
        /// Loads the view and asserts that it was found and belongs to the session's application
        /// before marking it removed and updating, all within one committed transaction.
        /// </summary>
        public void RemoveView(int iApplicationID, int iViewID)
		{
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges("_EditViews");

			try
			{
                using (AutoTransaction at = new AutoTransaction())
				{
				    var viewWriter = new ViewWriter();
                    viewWriter.LoadByID(iViewID);
				    m_AssertItemFound(viewWriter);
                    session.AssertApplicationID(viewWriter);
                    viewWriter.Remove();
                    viewWriter.Update();
				    
                    at.Commit();
				}
			}
			catch (Exception ex)
			{
			    m_nlog.Error("Could not delete View: ApplicationID = {0}, ViewID = {1}", iApplicationID, iViewID);
				m_nlog.ErrorException(ex.Message, ex);
				throw ex;
			}
		}

		private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// A writer whose ID is still 0 after LoadByID is taken to have found no record, which
		/// becomes a DirectoryException.
		/// </summary>
		void m_AssertItemFound(Privitix.DAO.BOItem writer)
		{
			if (writer.ID == 0)
			{
				throw new DirectoryException("Item not found");
			}
		}
	}
}
