using Privitix.Nmea;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// A control message as SanavCtrlBuilder writes it: "#" then comma separated fields up to "*",
    /// with no checksum. Field 0 is "#" and the username.
    /// </summary>
    public class SanavCtrlSentence : Sentence
    {
        internal SanavCtrlSentence(byte[] arrSentence)
            : base(arrSentence, new char[] { ',' }, new string[] { "*" })
        {
        }
    }
}
