/*
 * Wraps one raw SelvoVel sentence as a Sentence, passing null as the base's second argument.
 */
using Privitix.Nmea;

namespace WelmeRel.SelvoVel
{
    public class SelvoVelSentence :  Sentence
    {
        internal SelvoVelSentence(byte[] arrSentence, string[] arrPostfix) 
            : base(arrSentence, null, arrPostfix)
        {
        }
    }
}
