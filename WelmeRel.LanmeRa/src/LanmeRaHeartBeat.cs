/*
 * Recognises heartbeat sentences by comparing the whole command from GetCommand() with a fixed
 * text, returning false for null. The class derives from NmeaBase, refuses to build sentences and
 * parses nothing.
 */
using System;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaHeartBeat : NmeaBase
    {
        public static bool IsHeartBeat(Sentence sentence)       
        {
            bool isHeartBeat = false;

            if (sentence != null)
            {                
                isHeartBeat = sentence.GetCommand() == "+GTHBD=HeartBeat";
            }

            return isHeartBeat;
        }

		protected override Sentence BuildSentence()
		{
			throw new NotSupportedException("Heartbeat sentences are not built.");
		}

		protected override void ParseSentence(Sentence sentence)
		{
			// Do nothing.
		}
    }    
}
