namespace WelmeRel.SelvoVel
{
    using Privitix.Nmea;

    /// <summary>
    /// One line of an EvleTec RX8/RV8 report: comma separated fields ending in CR LF, with no
    /// start prefix and no checksum.
    /// </summary>
    public class EvleTecRX8Sentence : Sentence
    {
        internal EvleTecRX8Sentence(byte[] arrSentence)
            : base(arrSentence, new char[] { ',' }, new string[] { "\r", "\n" })
        {
        }
    }
}
