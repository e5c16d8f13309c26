/*
 * Handles sentences whose command is MMSG: it keeps the text after the first '=' as the "MMSG"
 * status and sets an empty, invalid track point. The type check sits before the try, so its
 * FormatException is not rewrapped.
 */
using System;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.CydaTro
{
    public class CydaTroMMSG : CydaTroBase
    {
        public CydaTroMMSG(CydaTroSentence sentence) : base (sentence) { }

        public static bool IsMMSG(CydaTroSentence sentence)
        {
            return sentence != null && sentence.GetCommand() == "MMSG";
        }

        #region ISentenceClass Members

        protected override Sentence BuildSentence()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        protected override void ParseSentence(Sentence sentence)
        {
            CydaTroSentence cydaTroSentence = sentence as CydaTroSentence;

            // A sentence that is not a CydaTroSentence makes the cast null, so IsMMSG fails and it
            // is rejected here.
            if (!IsMMSG(cydaTroSentence))
            {
                throw new FormatException(string.Format("Not a MMSG {0}", sentence));
            }

            try
            {
                // If there is no '=', the whole trimmed sentence text is stored.
                string strMmsg = sentence.ToString().Trim();

                int iIndexOfEqual = strMmsg.IndexOf('=');

                if( iIndexOfEqual != -1)
                {
                    strMmsg = strMmsg.Substring(iIndexOfEqual + 1);
                }

                SetStatus("MMSG", strMmsg);
                SetTrackPoint(new TrackPoint(new Position(0,0), null,DateTime.MinValue, false));
                                
            }
            catch (Exception ex)
            {
                throw new FormatException(string.Format("Could not parse {0}", sentence), ex);
            }
        }

        #endregion
    }
}
