/*
 * Read-only access to an application's user template access masks, delegating queries to a
 * UserTemplateReaderDAO.
 */
using System;
using System.Collections.Generic;

using Privitix;
using Privitix.DAO;
using WelmeRel.Online.Directory.DAO;

namespace WelmeRel.Online.Directory
{
    public class UserTemplateAccessMaskReader : BOReaderBase, IBORepresentationReader
    {
        public UserTemplateAccessMaskReader()
        {
            DaoBaseObject = new UserTemplateReaderDAO();
        }


        public IEnumerable<UserTemplateBag> GetUserTemplateAccessMasks(Int32 iApplicationID)
        {
            return DAO.GetUserTemplateAccessMasks(iApplicationID);
        }

        /// <summary>
        /// Iterator method, so the DAO query runs only when the result is enumerated. Each bag is
        /// yielded as an IBORepresentation.
        /// </summary>
        public IEnumerable<IBORepresentation> GetByApplication(Int32 iApplicationID)
        {
            foreach (var item in GetUserTemplateAccessMasks(iApplicationID))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Typed view of DaoBaseObject; the cast relies on the constructor's assignment.
        /// </summary>
        protected new UserTemplateReaderDAO DAO
        {
            get { return (UserTemplateReaderDAO)this.DaoBaseObject; }
        }
    }
}
