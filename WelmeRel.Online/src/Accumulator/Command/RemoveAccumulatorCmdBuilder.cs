using Privitix.Directory;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using System;
using Privitix.DAO;

namespace WelmeRel.Online.Accumulator.Command
{
    /// <summary>
    /// Builds the command that removes one accumulator or a batch of accumulators.
    /// </summary>
    //FRCMD _RemoveAccumulator ROUTE(user,-1,direct)
    //FRVAL AccumulatorID=34
    //FRCMD _RemoveAccumulator ROUTE(user,-1,direct)
    //FRVAL BatchAccIDs=34,35,36

    public class RemoveAccumulatorCmdBuilder : FRCMD
    {
        public RemoveAccumulatorCmdBuilder(int iAccumulatorID)
            : base(null, "_RemoveAccumulator", ParameterType.Nmea, 0, (string[])null)
        {
            AddSentence(new FRVAL("AccumulatorID", iAccumulatorID));
        }

        public RemoveAccumulatorCmdBuilder(String strAccumulatorIDs)
            : base(null, "_RemoveAccumulator", ParameterType.Nmea, 0, (string[])null)
        {
            AddSentence(new FRVAL("BatchAccIDs", strAccumulatorIDs));
        }
    }
}
