/*
 * Contract for reading GateUserBag sequences in four ways: by view, by a set of user IDs, by a set
 * of tag IDs, or by application.
 */
using System.Collections.Generic;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.DataAdapters
{
    public interface IGateUserDataAdapter
    {
        IEnumerable<GateUserBag> GetUsersByView(int iViewID);
        IEnumerable<GateUserBag> GetUsersByIDs(IEnumerable<int> userIDs);
        IEnumerable<GateUserBag> GetUsersInTags(IEnumerable<int> tagIDs);
        IEnumerable<GateUserBag> GetGateUsersByApplication(int iApplicationID);
    }
}
