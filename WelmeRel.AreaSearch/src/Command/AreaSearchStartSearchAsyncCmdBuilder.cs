/*
 * Builds the outgoing _AreaSearchStartSearchAsync command with NMEA parameters: it sets the given
 * route, then appends every sentence in the collection's enumeration order.
 */
using Privitix.Nmea;
using System.Collections.Generic;

namespace WelmeRel.AreaSearch.Command
{   
    public class AreaSearchStartSearchAsyncCmdBuilder : Privitix.Nmea.FRCMD
    {
        public AreaSearchStartSearchAsyncCmdBuilder(Privitix.Nmea.ROUTE route, ICollection<Sentence> sentences) : 
            base(null, "_AreaSearchStartSearchAsync", Privitix.Nmea.ParameterType.Nmea)
        {
            SetRoute(route);

            foreach (Sentence sentence in sentences)
            {
                AddSentence(sentence);
            }
        }

    }
}
