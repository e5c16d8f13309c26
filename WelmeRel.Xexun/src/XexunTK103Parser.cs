using Privitix.Nmea;

namespace WelmeRel.Xexun
{
    /// <summary>
    /// This handles the TK103 messages "(...)"; they carry no checksum, so every sentence is
    /// accepted.
    /// </summary>
    public class XexunTK103Parser : Parser
    {
        public XexunTK103Parser()
            : base(new string[] { "(" }, ")")
        {
        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new XexunTK103Sentence(arrSentence);
        }

        protected override bool ValidateSentence(byte[] arrData)
        {
            // This format carries no checksum, so there is nothing to verify.
            return true;
        }
    }
}
