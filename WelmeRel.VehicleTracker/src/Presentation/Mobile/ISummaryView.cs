/*
 * Summary view contract that receives the per-view online and offline counts and a list of alarms
 * to display.
 */
using System.Collections.Generic;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using Privitix.Directory;
using Privitix.MVP;

namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    public interface ISummaryView : IBaseView, IView
    {
        void ListViews(IEnumerable<SummaryView> views);
        void ListAlarms(IEnumerable<GateEvent> events);
    }
}
