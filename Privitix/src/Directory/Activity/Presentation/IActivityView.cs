using System.Collections.Generic;
using Privitix.MVP;

namespace Privitix.Directory.Activity.Presentation
{
    /// <summary>
    /// The view that the orhcestrator (The ActivityPresenter) uses.
    /// <seealso cref="ActivityPresenter"/>
    /// </summary>
    public interface IActivityView : IView
    {
        /// <summary>
        /// Event triggered when user filter on the data
        /// </summary>
        event FilterActivityEventHandler OnFilter;
        /// <summary>
        /// Allows the orchestrator to display all the found activity loggings.
        /// </summary>
        /// <param name="listActivity">Collection of activity loggings.</param>
        void ShowResults(IEnumerable<ActivityBag> listActivity);
        /// <summary>
        /// Set the error message to display it on the view.
        /// </summary>
        /// <param name="strMessage">Message that should be displayed.</param>
        void SetError(string strMessage);
    }
}
