/*
 * Supplies View objects by application, by a set of IDs or by a single ID. The list lookups go
 * through ViewReader, while the single-ID lookup loads a ViewWriter and converts it.
 */
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Functional.Linq;
using WelmeRel.Online.DataAdapters;

namespace WelmeRel.Online.DataAdapters
{
    public class ViewDataAdapter : IViewDataAdapter
    {
        #region IViewDataAdapter Members

        public IEnumerable<WelmeRel.Online.Directory.View> GetViewsByApplication(int iApplicationID)
        {
            return new ViewReader().GetByApplication(iApplicationID);
        }

        public WelmeRel.Online.Directory.View GetViewByID(int iViewID)
        {
            ViewWriter writer = new ViewWriter();
            // The writer is loaded first so that ToView has the row for iViewID to convert.
            writer.LoadByID(iViewID);
            return writer.ToView();
        }

        public IEnumerable<WelmeRel.Online.Directory.View> GetViewsByIDs(IEnumerable<int> arrViewID)
        {
            return new ViewReader().GetByID(arrViewID);
        }
        #endregion
    }
}
