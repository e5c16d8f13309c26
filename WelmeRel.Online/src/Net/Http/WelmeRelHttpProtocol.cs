using Privitix.Nmea;

namespace WelmeRel.Online.Net.Http
{
    /// <summary>
    /// WelmeRel protocol over HTTP
    /// </summary>
    public class WelmeRelHttpProtocol : WelmeRelProtocol
    {
        /// <summary>
        /// New instance
        /// </summary>
        /// <param name="conn"></param>
        public WelmeRelHttpProtocol(NmeaConnection conn)
            : base(conn)
        {
        }
        /// <summary>
        /// Sentences over the query-string transport are read and written without a checksum.
        /// </summary>
        protected override bool UseChecksum
        {
            get { return false; }
        }
                /// <summary>
        /// Translate sentence to device
        /// </summary>
        /// <param name="sentence"></param>
        public override void TranslateToDevice(Sentence sentence)
        {
            // Null sentences are dropped; others are written as bytes to the connection's
            // response.
            if(null != sentence)
            {
                NmeaConnection.ProtocolToDevice(sentence.ToByteArray());
            }
        }
    }
}
