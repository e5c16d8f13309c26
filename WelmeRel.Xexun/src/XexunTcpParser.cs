using Privitix.Nmea;

namespace WelmeRel.Xexun
{
    /// <summary>
    /// Finds the reports of TK102 / TK102-2 units in the TCP stream: lines ending in CR LF that
    /// hold a GPRMC sentence and the IMEI (see XexunReport). Other lines are dropped.
    /// </summary>
    public class XexunTcpParser : Parser
    {
        public XexunTcpParser()
            : base(new string[] { "" }, "\r\n")
        {
        }

        /// <summary>
        /// The next report, or null when no complete one is buffered.
        /// </summary>
        public XexunReport NextReport()
        {
            Sentence sentence = NextSentence();
            return sentence != null ? new XexunReport(sentence) : null;
        }

        protected override bool ValidateSentence(byte[] arrData)
        {
            string strLine = System.Text.Encoding.ASCII.GetString(arrData);
            int iRmc = strLine.IndexOf("GPRMC", System.StringComparison.Ordinal);
            return iRmc != -1 && strLine.IndexOf('*', iRmc) != -1 && strLine.IndexOf("imei:", System.StringComparison.Ordinal) != -1;
        }
    }
}
