/*
 * Reads user tags through a DAO from the directory DAO factory. The constructor stores it in
 * DaoBaseObject, and the DAO property casts it back. GetByApplication(int) and
 * GetByUserAndApplication keep only tags of kind Normal. The bIncludeSpecialTags overload with
 * true, the GetByIDs overloads and the explicit IBORepresentationReader method return DAO results
 * unfiltered. UserTagStore fills its per-application cache through the unfiltered path.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory
{
    public class UserTagReader : BOReaderBase, IBORepresentationReader, IBORepresentationReaderTypeProvider
    {
        public UserTagReader()
        {
            DaoBaseObject = DirDAOFactory.GetDAOFactory().GetUserTagReaderDAO();
        }

        public IEnumerable<UserTag> GetByApplication(int iApplicationID, bool bIncludeSpecialTags)
        {
            // With false this defers to the filtering overload, so only Normal tags come back;
            // with true the DAO result is returned as is, including other kinds such as All.
            if (!bIncludeSpecialTags)
            {
                return GetByApplication(iApplicationID);
            }

            return DAO.GetByApplication(iApplicationID);
        }

        public IEnumerable<int> GetUserIDForAllTag(int iApplicationID)
        {
            return DAO.GetUserIDForAllTag(iApplicationID);
        }

        public IEnumerable<UserTag> GetByApplication(int iApplicationID)
        {
            // The DAO returns every kind of tag; this predicate drops all but Normal ones.
            return Privitix.Collections.Enumerable.FindAll<UserTag>(DAO.GetByApplication(iApplicationID), tag => tag.Kind == UserTagKind.Normal);
        }

        public IEnumerable<UserTag> GetByUserAndApplication(int iUserID, int iApplicationID)
        {
            return Privitix.Collections.Enumerable.FindAll<UserTag>(DAO.GetByUserAndApplication(iUserID, iApplicationID), tag => tag.Kind == UserTagKind.Normal);
        }

        public IEnumerable<UserTag> GetByIDs(IEnumerable<int> iTagIDs)
        {
            return DAO.GetByIDs(iTagIDs);
        }

        public IEnumerable<UserTag> GetByIDs(int iApplicationID, IEnumerable<int> iTagIDs)
        {
            return DAO.GetByApplicationAndIDs(iApplicationID, iTagIDs);
        }

        /// <summary>
        /// A direct cast, so a DaoBaseObject of another type throws InvalidCastException; being
        /// virtual, subclasses can supply a different DAO here.
        /// </summary>
        protected virtual UserTagReaderDAOSQL DAO { get { return (UserTagReaderDAOSQL)DaoBaseObject; } }

        #region IBORepresentation Members
        
        /// <summary>
        /// Re-yields each tag so an IEnumerable&lt;UserTag&gt; can be returned as
        /// IEnumerable&lt;IBORepresentation&gt;. Unlike the public GetByApplication(int), no Kind
        /// filter is applied. The DAO query runs only when the result is enumerated.
        /// </summary>
        IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
        {
            foreach (var _ in DAO.GetByApplication(iApplicationID))
                yield return _;
        }

        public Type RepresentingBOType { get { return typeof(UserTagWriter); } }

        #endregion
    }
}
