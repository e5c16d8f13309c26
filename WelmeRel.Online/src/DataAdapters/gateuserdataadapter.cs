/*
 * Serves lists of gate users by delegating to GateUserReader, with a new reader for each call. The
 * lookup by view first turns the view ID into a View object through ViewReader.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Directory;
using Privitix.Functional.Linq;
using WelmeRel.Online.DataAdapters;

namespace WelmeRel.Online.DataAdapters
{
    public class GateUserDataAdapter : IGateUserDataAdapter
    {
        #region IGateUserDataAdapter Members

        public IEnumerable<WelmeRel.Online.Directory.GateUserBag> GetAllUsers()
        {
            throw new NotSupportedException();
        }

        public IEnumerable<GateUserBag> GetUsersByView(int iViewID)
        {
            // Only the first view returned for the one-element ID array is used.
            WelmeRel.Online.Directory.View view = new ViewReader().GetByID(new int[] { iViewID }).First();

            GateUserReader reader = new GateUserReader();

            return reader.GetUsersByView(view);
        }

        public IEnumerable<GateUserBag> GetUsersByIDs(IEnumerable<int> userIDs)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<GateUserBag> GetUsersInTags(IEnumerable<int> tagIDs)
        {
            // Passes 0 and -1 as the reader's last two arguments on every call, so callers cannot
            // vary them.
            return new GateUserReader().GetUsersInTags(tagIDs, 0, -1);
        }

        public IEnumerable<GateUserBag> GetGateUsersByApplication(int iApplicationID)
        {
            return new GateUserReader().GetGateUserByApplication(iApplicationID);
        }
        #endregion
    }
}
