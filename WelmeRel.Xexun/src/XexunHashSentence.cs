/*
 * Holds one hash-format sentence whose end marker is ';'.
 */
using Privitix.Nmea;

namespace WelmeRel.Xexun
{
    public class XexunHashSentence : Sentence
    {

        public XexunHashSentence(byte[] arrData)
            : base(arrData, null, new string[] { ";" })
        { }
    }
}
