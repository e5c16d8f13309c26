using System;
using System.Globalization;
using Privitix.Directory;
using Privitix.Nmea;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Accumulator.Command
{
    //FRCMD _InitiateAccumulator ROUTE(device,<_BACKGROUND>,tcp)
    //FRVAL AccumulatorID=34
    //FRVAL Value=1234.5
    //FRVAL TimeStamp=<time>
    /// <summary>
    /// Encoded command that clears an accumulator's data and starts it again at a value and time
    /// (run by InitiateAccumulatorCmdExe on the background device).
    /// </summary>
    public class InitiateAccumulatorCmdBuilder : FRCMD
    {
        public InitiateAccumulatorCmdBuilder(int iAccumulatorID, double dblValue, DateTime dtTime)
            : base(null, "_InitiateAccumulator", ParameterType.Nmea, 0, (string[])null)
        {
            AddSentence(new FRVAL("AccumulatorID", iAccumulatorID));
            // Read back with the invariant culture; "R" keeps every digit of the value.
            AddSentence(new FRVAL("Value", dblValue.ToString("R", CultureInfo.InvariantCulture)));
            AddSentence(new FRVAL("TimeStamp", dtTime));

            GateUser sys = new GateUser();
            sys.LoadByUsername(User.CMD_USERNAME);
            Device dev = new Device();
            dev.LoadByNameAndOwner("_BACKGROUND", sys);
            SetRoute(new ROUTE("device", dev.ID.ToString(), "tcp"));
        }
    }
}
