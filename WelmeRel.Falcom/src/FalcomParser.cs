/*
 * Splits incoming Falcom bytes into sentences that start with "$". It turns each recognised
 * sentence into a FalcomBase for the protocol.
 */
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Falcom
{ 
    public class FalcomParser : Parser
    {
        public FalcomParser()
            : base(new string[] { "$" }, "$<end>")
        {
        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new FalcomSentence(arrSentence);
        }

        protected override bool IgnoreRepeatedStartPrefix
        {
            get { return true; }
        }
 
        protected override bool ValidateSentence(byte[] arrData)
        {
            // This always accepts, so no sentence is rejected at this step.
            return true;
        }

        public static FalcomBase CreateBase(FalcomSentence sen)
        {
            // When the sentence is not a report, the result stays null, so callers must check for
            // null.
            FalcomBase fb = null;
            if (FalcomReport.IsReport(sen))
            {
                fb = new FalcomReport(sen);
            }

            return fb;
        }
    }
}
