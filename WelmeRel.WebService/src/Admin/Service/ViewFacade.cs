/*
 * Serves the administration operations on the views of an application: listing them, fetching one,
 * saving and removing. Each method first gets a Session for the application and checks the
 * "_ReadViews" or "_EditViews" privilege before touching data. Reads go through a ViewReader, and
 * results are wrapped in a SerializationWrapper under the key "result". Writes go through a
 * ViewWriter inside a Transaction; only after a successful commit are AuthenticationManager and
 * CachedViewReader cleared and ResetNmeaSessionCache called. The class is abstract, and
 * JsonViewManagerFacade supplies its GetSessionID from the request's session cookie.
 */
using System;
using System.Collections.Generic;

using Privitix.Directory;
using Privitix.Directory.Security;
using WelmeRel.Admin.Service.ViewBags;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using NLog;
using Privitix.DAO;
namespace WelmeRel.Admin.Service
{
    public abstract class ViewFacade : AdministrationFacade 
    {
        /// <summary>
        /// One logger shared by all instances; SaveView and RemoveView use it to record the failing
        /// input and the exception before rethrowing.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Returns the application's views that the caller may see. With "_EditViews" every view is
        /// returned. With only "_ReadViews", each view must also pass the read check for its own
        /// ID. Example: a read-only caller, views 3 and 7, per-view check passes for 7 only, so the
        /// result holds just view 7.
        /// </summary>
        public SerializationWrapper GetViews(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            bool hasApplicationReadPrivilege = session.CheckApplicationPrivilege("_ReadViews");
            bool hasApplicationEditPrivilege = session.CheckApplicationPrivilege("_EditViews");

            // A caller with neither privilege is rejected before any view is read.
            if (!hasApplicationEditPrivilege && !hasApplicationReadPrivilege)
            {
                throw new AuthorizationException("You have insufficient rights to get views.", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ViewReader reader = new ViewReader();
            List<View> views = new List<View>();

            foreach (View view in reader.GetByApplication(iApplicationID))
            {
                // The edit privilege short-circuits the per-view read check, so editors skip one
                // privilege lookup per view.
                if (hasApplicationEditPrivilege || (hasApplicationReadPrivilege && session.CheckApplicationPrivilege("_ReadViews", view.ID)))
                {
                    views.Add(view);
                }
            }
            
            return new SerializationWrapper(views, "result");
        }

        /// <summary>
        /// Access is granted by the read privilege checked for this view's ID, or by the
        /// application-wide edit privilege.
        /// </summary>
        public SerializationWrapper GetViewByID(int iApplicationID, int iViewID)
        {
            Session session = GetSession(iApplicationID);
            bool hasViewReadPrivilege = session.CheckApplicationPrivilege("_ReadViews", iViewID);
            bool hasViewEditPrivilege = session.CheckApplicationPrivilege("_EditViews");
            if (!hasViewEditPrivilege && !hasViewReadPrivilege)
            {
                throw new AuthorizationException("You have insufficient rights to get view.", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            	
            ViewReader reader = new ViewReader();
            // The view is looked up by ID and then passed through the session's application
            // filter, with each view's ApplicationID as the key. A view that exists under another
            // application is filtered out here.
            List<View> matchingViews = new List<View>(session.FilterByApplication<View>(reader.GetByID(new int[] { iViewID }), delegate(View view) { return view.ApplicationID; }));

            // Reached both for an unknown ID and for a view removed by the application filter; the
            // same message is used in both cases.
            if (matchingViews.Count == 0)
            {
                throw new Exception(string.Format("View with id: {0} does not exist",iViewID));
            }
            return new SerializationWrapper(matchingViews[0], "result"); 
        }

        /// <summary>
        /// Creates a view when viewBag.ID is zero or negative, otherwise updates the stored one.
        /// Every field, including the tag list, is overwritten from the bag, and ApplicationID is
        /// always set to iApplicationID.
        /// </summary>
        public void SaveView(int iApplicationID, ViewDetailsBag viewBag)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditViews");

            ViewWriter writer = new ViewWriter();
            Transaction transaction = Transaction.BeginTransaction();

            try
            {
                // An existing view must be found and belong to this application before any field
                // is overwritten; either failure throws into the catch block and rolls back.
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

                // The tag list is replaced, not merged: tags missing from the bag are dropped from
                // the view.
                writer.TagIDs.Clear();
                // AssertApplicationID for user-defined tags
                List<int> viewBagTagIds = viewBag.TagIDs != null ? new List<int>(viewBag.TagIDs) : new List<int>(); 
                // Only IDs that appear among this application's user tags are kept; unknown IDs
                // are dropped without error, and a null TagIDs leaves the view with no tags.
                // Example: bag [5, 5, 99], application tags {5, 8}, giving TagIDs [5], because the
                // loop runs over the application's tags, not the bag.
                UserTagReader tagReader = new UserTagReader();
                List<UserTag> userTags = new List<UserTag>(tagReader.GetByApplication(iApplicationID)); 
                foreach (UserTag tag in userTags)
                {
                    if (viewBagTagIds.Contains(tag.ID))
                    {
                        writer.TagIDs.Add(tag.ID);
                    }
                }

                // The caches are cleared only after the commit succeeds, so a failed save leaves
                // them as they were.
                writer.Update();
                transaction.Commit();                
                AuthenticationManager.Clear();
                CachedViewReader.Clear();              
            }
            catch (Exception ex)
            {
                // Rolls back, logs the bag's identifying fields, then rethrows so the caller still
                // sees the failure.
                transaction.Rollback();
                m_nlog.Error("Could not save View: ApplicationID = {0}, ViewBag.ID = {1}, ViewBag.Name = {2}, ViewBag.Description = {3}", iApplicationID, viewBag.ID, viewBag.Name, viewBag.Description);
                m_nlog.ErrorException(ex.Message, ex);
                throw ex;
            }            
            
            // Runs only when the save succeeded, since the catch block always rethrows.
            ResetNmeaSessionCache();
        }

        /// <summary>
        /// Deletes a view. It follows the same load, found-check, application-check, commit and
        /// cache-clearing order as SaveView.
        /// </summary>
        public void RemoveView(int iApplicationID, int iViewID)
        {
            Session oSession = GetSession(iApplicationID);
            oSession.AssertApplicationPrivileges("_EditViews");

            ViewWriter oWriter = new ViewWriter();
            Transaction oTransaction = Transaction.BeginTransaction();

            try
            {
                oWriter.LoadByID(iViewID);
                m_AssertItemFound(oWriter);
                oSession.AssertApplicationID(oWriter);

                oWriter.Remove();
                oWriter.Update();
             
                oTransaction.Commit();
                AuthenticationManager.Clear();
                CachedViewReader.Clear();
            }
            catch(Exception ex)
            {
                oTransaction.Rollback();
                m_nlog.Error("Could not delete View: ApplicationID = {0}, ViewID = {1}", iApplicationID, iViewID);
                m_nlog.ErrorException(ex.Message, ex);
                throw ex;
            }            

            ResetNmeaSessionCache();
        }

        /// <summary>
        /// A writer whose ID is still 0 after LoadByID is taken as not found, and a
        /// DirectoryException is thrown.
        /// </summary>
        private void m_AssertItemFound(BOItem writer)
        {
            if (writer.ID == 0)
            {
                throw new DirectoryException("Item not found");
            }
        }
    }
}
