/*
 * Splits raw Megastek bytes into a Sentence, using ',', ';' and '$' plus the strings CR, LF and
 * ';' as delimiters.
 */
using Privitix.Nmea;

namespace WelmeRel.Megastek
{
    public class MegastekSentence : Sentence
    {
        public MegastekSentence(byte[] arrData) 
            : base(arrData, new char[]{',',';','$'}, new string[]{"\r", "\n", ";"})
        {
        }
    }
}
