/*
 * Builds the _CleanupOldLiveEvents command with inline parameters and a null first base argument,
 * then binds it to the caller's route.
 */
namespace WelmeRel.Online.Event.Command
{
    public class CleanupOldLiveEventsCmdBuilder : Privitix.Nmea.FRCMD
    {        
        public CleanupOldLiveEventsCmdBuilder(Privitix.Nmea.ROUTE route)
            : base(null, "_CleanupOldLiveEvents", Privitix.Nmea.ParameterType.Inline)
        {
            SetRoute(route);
        }
    }
}
