using System;

namespace WelmeRel.SelvoVel
{
    using System.Collections.Generic;
    using Privitix.Nmea;
    using Privitix.Geo;
    
    /// <summary>
    /// Parses NMEA data encoded with the EvleTec RX8 and RV8 protocol.
    /// </summary>
    public class EvleTecRX8Parser : Parser
    {
        private string m_strIMEI;
        private string m_strProductCode = string.Empty;
        private List<Sentence> m_lstSen = new List<Sentence>();
        
        public static double ParseCoordinate(string strField)
        {
            // The last character is the hemisphere letter; the rest is the NMEA coordinate, so an
            // empty field throws.
            return ParseNmeaCoordinate(strField.Substring(0, strField.Length-1), strField.Substring(strField.Length-1, 1));
        }

        public static DateTime ParseDateTime(string strField)
        {
            // Reads yyMMddHHmmss as UTC in the 2000s, e.g. 240315123045 gives 2024-03-15 12:30:45.
            return new DateTime(
                int.Parse(strField.Substring(0,2))+2000, 
                int.Parse(strField.Substring(2,2)), 
                int.Parse(strField.Substring(4,2)), 
                int.Parse(strField.Substring(6,2)), 
                int.Parse(strField.Substring(8,2)), 
                int.Parse(strField.Substring(10,2)), 
                DateTimeKind.Utc);
        }
        
        /// <summary>
        /// Date is day/month/year and time is H:m:s with an optional millisecond part after a dot.
        /// </summary>
        public static DateTime ParseDateTime2(string strDate, string strTime)
        {
            string[] arrDateFields = strDate.Split('/');
            string[] arrTimeFields = strTime.Split(':','.');
            return new DateTime(
                int.Parse(arrDateFields[2]),// year
                int.Parse(arrDateFields[1]),// month
                int.Parse(arrDateFields[0]),// day
                int.Parse(arrTimeFields[0]),// hour
                int.Parse(arrTimeFields[1]),// min
                int.Parse(arrTimeFields[2]),// second
                (arrTimeFields.Length > 3 ? int.Parse(arrTimeFields[3]) : 0), // millisecond
                DateTimeKind.Utc);
        }

        public string IMEI
        {
            get { return m_strIMEI; }
        }

        protected override bool NoStartPrefix
        {
            get { return true; }
        }

        protected override bool ValidateSentence(byte[] arrData)
        {
            // Every sentence is accepted since no check is available.
            return true; // Cannot know if it is ok
        }
        
        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new EvleTecRX8Sentence(arrSentence);
        }
        
        public override Sentence NextSentence()
        {
            // Sentences only make sense grouped into reports.
            throw new InvalidOperationException("Use NextReport");
        }
        
        public EvleTecReport NextReport()
        {
            Sentence oSen = null;
            EvleTecReport oReport = null;
            string strProductCode = m_strProductCode;
            while ((oSen = base.NextSentence()) != null)
            {
                // A two field header with HB or a 6 character code ends the current report and
                // gives the IMEI and product code for the next.
                if (oSen.FieldCount == 2 // Status packet or new packet
                    && (oSen.GetField(1) == "HB" || oSen.GetField(1).Length == 6 ) // V 1.3.0. Sentence 0: 35346312345678902F00320F01009601
                    )
                {
                    m_strIMEI = oSen.GetField(0);
                    m_strProductCode = oSen.GetField(1);
                    // A header with no collected sentences just updates the IMEI and product code
                    // and keeps reading.
                    if (m_lstSen.Count > 0)
                        break;
                    strProductCode = m_strProductCode;
                }
                else
                {
                    m_lstSen.Add(oSen);
                }
            }
            // Returns null when the stream ended without collected sentences.
            if (m_lstSen.Count > 0)
            {
                // The product code comes from the header that began this report, which an earlier
                // call may have read; before any header it is empty and the report is parsed as RX8.
                if (EvleTecRV8Report.IsRV8Report(strProductCode))
                    oReport = new EvleTecRV8Report(m_lstSen);
                else
                    oReport = new EvleTecRX8Report(m_lstSen);
                m_lstSen.Clear();
            }
            return oReport;
        }
    }
}
