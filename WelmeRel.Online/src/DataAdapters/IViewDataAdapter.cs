/*
 * Contract for reading Directory.View objects by application, by a single view ID, or by a set of
 * view IDs.
 */
using System.Collections.Generic;

namespace WelmeRel.Online.DataAdapters
{
    public interface IViewDataAdapter
    {
        IEnumerable<WelmeRel.Online.Directory.View> GetViewsByApplication(int iApplicationID);
        WelmeRel.Online.Directory.View GetViewByID(int iViewID);
        IEnumerable<WelmeRel.Online.Directory.View> GetViewsByIDs(IEnumerable<int> arrViewID);
    }
}
