/*
 * Builds the "_Cleanup" command for a route by packing the application ID, type ID, name and
 * period as named FRVAL sentences, which CleanupCmdExe reads back by name.
 */
using Privitix.Nmea;
using WelmeRel.Cleanup.Providers;

namespace WelmeRel.Cleanup.Command
{
    public class CleanupCmdBuilder : FRCMD
    {
        public CleanupCmdBuilder(ROUTE route, int iApplicationID, int iTypeID, string strName, PeriodHelper period) : base(null, "_Cleanup", ParameterType.Nmea, 0, null)
        {
            SetRoute(route);

            FRVAL frVal = new FRVAL("ApplicationID", iApplicationID);
            AddSentence(frVal.ToSentence());

            frVal = new FRVAL("TypeID", iTypeID);
            AddSentence(frVal.ToSentence());

            frVal = new FRVAL("Name", strName);
            AddSentence(frVal.ToSentence());

            // The period travels as text, and the executor rebuilds it with the PeriodHelper
            // string constructor.
            frVal = new FRVAL("Period", period.ToString());
            AddSentence(frVal.ToSentence());
        }
    }
}
