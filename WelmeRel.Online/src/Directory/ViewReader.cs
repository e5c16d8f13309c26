/*
 * Reads views through the factory's view DAO by application, by ID list or by both. For a given
 * user it narrows the application's views to those whose status filter matches that user. Its
 * generic interface method exposes the per-application list as representations, with ViewWriter
 * named as the writer type.
 */
using System;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using Privitix.ObjectEvent;

namespace WelmeRel.Online.Directory
{
    public class ViewReader : Privitix.DAO.BOReaderBase, Privitix.IBORepresentationReader, Privitix.IBORepresentationReaderTypeProvider
    {
        public ViewReader()
        {
            DaoBaseObject = WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetViewReaderDAO();
        }
        public IEnumerable<View> GetByApplication(int iApplicationID)
        {
            return DAO.GetByApplication(iApplicationID);
        }
        public IEnumerable<View> GetByID(IEnumerable<int> arrViewID)
        {
            return DAO.GetByID(arrViewID);
        }
        public IEnumerable<View> GetByApplicationAndID(int iApplicationID, IEnumerable<int> arrViewID)
        {
            return DAO.GetByApplicationAndID(iApplicationID, arrViewID);
        }
        // Returns a view if the user filter matches the view's criteria.
        public IEnumerable<View> GetByApplicationAndUser(int iApplicationID, int iUserID)
        {
            IEnumerable<View> views;
            GateUserReader userReader = new GateUserReader();
            // The user is looked up by ID first. If the lookup does not return exactly one user,
            // the method yields nothing. Because this is an iterator, neither lookup runs until
            // the caller enumerates.
            List<GateUserBag> user = new List<GateUserBag>(
            userReader.GetUsersByIDs(new[] { iUserID }, 0, -1));
            if (user.Count == 1)
            {
                views = DAO.GetByApplicationAndUser(iApplicationID, iUserID);
                foreach (View v in views)
                {
                    // Each view the DAO returns is checked again against the loaded user, so only
                    // views whose status filter the user passes are returned.
                    if (v.MatchStatusFilter(user[0]))
                        yield return v;
                }
            }
        }

        #region IBORepresentationReader Members

        IEnumerable<Privitix.IBORepresentation> Privitix.IBORepresentationReader.GetByApplication(int iApplicationID)
        {
            foreach (View view in GetByApplication(iApplicationID))
                yield return view;
        }

        #endregion

        #region IBORepresentationReaderTypeProvider Members

        public Type RepresentingBOType
        {
            get { return typeof(ViewWriter); }
        }

        #endregion

        protected virtual WelmeRel.Online.Directory.DAO.ViewReaderDAOSQL DAO
        {
            get
            {
                return (WelmeRel.Online.Directory.DAO.ViewReaderDAOSQL)base.DaoBaseObject;
            }
        }

    }
}
