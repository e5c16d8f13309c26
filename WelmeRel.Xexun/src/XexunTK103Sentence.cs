using Privitix.Nmea;

namespace WelmeRel.Xexun
{
    /// <summary>
    /// A TK103 message: "(" ID, command, data ")".
    /// </summary>
    public class XexunTK103Sentence : Sentence
    {
        /// <summary>
        /// The sentence ends at ")".
        /// </summary>
        public XexunTK103Sentence(byte[] arrData)
            : base(arrData, null, new string[] { ")" })
        { }
    }
}
