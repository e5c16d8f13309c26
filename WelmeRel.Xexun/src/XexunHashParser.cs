using Privitix.Nmea;

namespace WelmeRel.Xexun
{
    /// <summary>
    /// This handles "imei:..." reports ending in ";"; it has no checksum, so every sentence is
    /// accepted.
    /// </summary>
    public class XexunHashParser : Parser
    {
        public XexunHashParser()
            : base(new string[] { "imei:" }, ";")
        {
           

        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            // The sentence is built directly from the bytes, and field splitting happens in
            // XexunHashReport.
            return new XexunHashSentence(arrSentence);
        }
        /// <summary>
        /// Validate the checksum of the sentence
        /// </summary>
        /// <param name="arrData">Inbound bytes</param>
        /// <returns>true if this is a valid sentence</returns>
        protected override bool ValidateSentence(byte[] arrData)
        {
             
            // This format carries no checksum, so there is nothing to verify.
            return true;
        }
    }
}
