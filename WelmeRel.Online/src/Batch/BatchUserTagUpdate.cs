/*
 * Applies one batch of additions and removals to a single named user tag in an application and
 * returns the user IDs whose membership changed. The tag is loaded by name and application ID, and
 * its UserIDs list is edited in memory. It is written back with one Update call only after both
 * input lists have been processed.
 */
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.DAO;

namespace WelmeRel.Online.Batch
{
    public class BatchUserTagUpdate
    {
        private readonly int _iAppID;

        public BatchUserTagUpdate(int iAppID)
        {
            _iAppID = iAppID;
        }

        public List<int> UpdateUserTag(string strUserTagName, List<int> lstUsersToAdd, List<int> lstUsersToRemove)
        {
            UserTagWriter wtrUserTag = new UserTagWriter();

            List<int> lstUpdatedUserIDs = new List<int>();

            wtrUserTag.LoadByName(strUserTagName, _iAppID);
            // If the writer is still IsNew after loading, the tag is treated as not existing in
            // this application.
            if (wtrUserTag.IsNew) {
                throw new NotFoundException("Unknown UserTag " + strUserTagName);
            }

            foreach (int iID in lstUsersToAdd)
            {
                // Users who are not in the application, or who already carry the tag, are skipped.
                // They do not appear in the returned list.
                if (UsersInAppStore.GetSingleton().IsInApp(_iAppID, iID))
                {
                    if (!wtrUserTag.UserIDs.Contains(iID))
                    {
                        wtrUserTag.UserIDs.Add(iID);
                        lstUpdatedUserIDs.Add(iID);
                    }
                }
            }

            foreach (int iID in lstUsersToRemove)
            {
                // Remove returns false for users who did not carry the tag, so those users are not
                // reported as changed.
                if (wtrUserTag.UserIDs.Remove(iID))
                {
                    // A user who is added and removed in the same batch is reported once. For
                    // example, adding [5] and removing [5] to an untagged 5 returns [5], even
                    // though the net membership is unchanged.
                    if (!lstUpdatedUserIDs.Contains(iID))
                    {
                        lstUpdatedUserIDs.Add(iID);
                    }
                }
            }

            wtrUserTag.Update();
            return lstUpdatedUserIDs;
        }
    }
}
