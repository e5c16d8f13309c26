/*
 * Map view contract: it supplies the user or event IDs to show, takes markers added onto a shared
 * static map builder, renders that builder, and displays user and alarm details.
 */
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using Privitix.Web.Map;
using Privitix.MVP;

namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    public interface IMapView : IBaseView, IView
    {
        long EventID { get; }             
        int UserID { get; }
        
        void AddAlarmMarker(WelmeRel.Online.Event.GateEvent alarm, IStaticMapBuilder mb);               
        void AddUserMarker(WelmeRel.Online.Directory.GateUserBag user, IStaticMapBuilder mb);             
        void RenderMap(IStaticMapBuilder mb);               
        void DisplayUserInfo(GateUserBag user);
        void DisplayAlarmInfo(GateEvent alarm);
    }
}
