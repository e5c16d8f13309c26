using System;
using System.Text;
using Privitix.Nmea;
using NLog;
using Privitix.Buffer;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// Parses sanav NMEA reports sent from Sanav devices.
    /// </summary>
    public class SanavReportParser: IPoolParser
    {
        /// <summary>
        /// Parser for the IMEI in reports.
        /// </summary>
        IMEIParser m_imeiParser = new IMEIParser();
        string m_strImei = null;
        
        /// <summary>
        /// Parses sanav NMEA reports sent from Sanav devices.
        /// </summary>
        public SanavReportParser()
        {
            // The IMEI parser also receives the raw RMC stream, so it has to accept IMEIs that it
            // would otherwise reject.
            m_imeiParser.AllowUnsafe = true;
        }

        /// <summary>
        /// Write NMEA data to this stream.
        /// </summary>
        /// <param name="arrData">The NMEA data.</param>
        /// <returns>Returns the number of sentences written.</returns>
        public int Write(byte[] arrData)
        {
            if (arrData == null)
                return 0;
            // If a packet is larger than the space left in the RMC buffer, the partial state is
            // dropped instead of letting the buffer overflow.
            if (m_rmcParser.EmptyLength < arrData.Length){
                Reset();
            }
            string s = System.Text.Encoding.ASCII.GetString(arrData);
            // Any packet that contains "imei" starts a new report, so leftover data from an
            // earlier packet is not mixed with it.
            if (s.IndexOf("imei", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                Reset();
            }
            
            m_imeiParser.Write(arrData);
            return m_rmcParser.Write(arrData);
        }

        /// <summary>
        /// Write NMEA data to this stream.
        /// </summary>
        /// <param name="strData">The NMEA data.</param>
        public void Write(string strData){
            if(strData != null)
                Write(System.Text.Encoding.ASCII.GetBytes(strData));
        }

        /// <summary>
        /// Return the IMEI contained in the reeports.
        /// </summary>
        public string IMEI{
            get{
                return m_strImei;
            }
        }

        /// <summary>
        /// Shall we parse one packet at a time.
        /// </summary>
        bool m_bOnePacket = false;

        /// <summary>
        /// Shall the protocol parse one packet at a time.
        /// </summary>
        public bool OnePacket{
            get{
                return m_bOnePacket;
            }
            set{
                m_bOnePacket = value;
            }
        }

        RmcParser m_rmcParser = new RmcParser();

        /// <summary>
        /// Store the RMC until we 
        /// have the status fields as well.
        /// </summary>
        RMC m_rmc = null;

        /// <summary>
        /// Store the buffer here and add it to the parser buffer
        /// when we know this sentence is valid.
        /// </summary>
        Circular m_cirTail = new Circular(1024);

        // Only allow CRLF's as delimiters. Faster and one protocol only allows 1 packet
        // at a time anyway.
        bool m_bRequireCrLf = false;

        /// <summary>
        /// Get the next complete sentence from this pool.
        /// </summary>
        /// <returns></returns>
        public SanavReport NextReport(){
            SanavReport report = null;
            // The last IMEI seen is kept and used for later reports from this stream that have no
            // IMEI of their own.
            string strImei = m_imeiParser.NextIMEI();
            if (strImei != null)
                m_strImei = strImei;

            // The RMC is held across calls until enough trailing fields have arrived to decide
            // that the report is complete.
            if (m_rmc == null){
                Sentence rmc = m_rmcParser.NextSentence();
                if (RMC.IsRMC(rmc)){
                    m_rmc = new RMC(rmc);
                }
            }

            if (m_rmc != null){
                // The tail is added to the circular buffer so that fields arriving in later
                // packets are joined to the same report.
                byte[] arrReadBuffer = m_rmcParser.ReadBuffer();
                if (arrReadBuffer != null){
                    m_cirTail.Write(arrReadBuffer);
                    string strLine = Encoding.ASCII.GetString(m_cirTail.Peek(0, m_cirTail.UsedLength));
                    
                    // Ignore anything before the first comma
                    int nIndex = strLine.IndexOf(",");
                    if (nIndex != -1){
                        strLine = strLine.Substring(nIndex + 1);
                    }
                    
                    // Hyphens are delimiters too, so any field containing "-" is split into
                    // separate fields.
                    string[] arrFields = strLine.Trim().Split(new char[]{',', ';', '(', ')', '-'}, StringSplitOptions.RemoveEmptyEntries);
                    int nShift = 0;
                    bool bSend = false;
                    
                    bool bHas7SegmentDisplay = false;
                    // A leading six-character "mV" field moves the fixed field positions used
                    // below one place to the right.
                    if (arrFields.Length > nShift && arrFields[nShift].Length == 6 && arrFields[nShift].EndsWith("mV")){
                        // Battery voltage shown on 7 Segment LCD instead of as a text field
                        nShift++;
                        bHas7SegmentDisplay = true;
                    }

                    
                    // Once one report has ended with CRLF, every later report from this stream
                    // must also end with CRLF before it is sent.
                    if (m_bRequireCrLf){
                        // We have previuously had cr line feed, so only
                        // accept cr line feed as sentence terminator
                        // Is a CRLF present?
                        if (strLine.IndexOf("\r\n") != -1){
                            bSend = true;
                        }
                    }else if(arrFields.Length >= nShift + 1){
                        // Check if the terminator is CRLF.
                        if (strLine.IndexOf("\r\n") != -1){ 
                            // This sentence is CRLF terminated. 
                            // We will ignore all other terminators in future 
                            // sentences.
                            bSend = true;
                            // This setting is never cleared, including by Reset.
                            m_bRequireCrLf = true;
                        }else if (arrFields.Length == 1){
                            // Only use 1 packet
                            bSend = true;
                        }else if (arrFields.Length == 37  + nShift && arrFields[1  + nShift].Length == 3){ // AUTO
                            // Is an Auto message
                            bSend = true;
                        }else if (arrFields.Length == 44  + nShift && arrFields[1  + nShift].Length == 4){ // POLL
                            // Is a Poll message
                            bSend = true;
                        }else if (arrFields.Length == 2 && arrFields[1].Length == 4){
                            // Reports ending without CRLF are recognised only by their field count
                            // and field widths, which must match the cases in SanavReport.
                            bSend = true;
                        }else if((arrFields.Length == 9 || arrFields.Length == 8) && arrFields[1].Length == 4 && arrFields[6].IndexOf('.') != -1){
                            // What we have left is a special version of the poll message
                            // Could be:
                            // 
                            // $GPRMC...,XXYY,XXYY,GGHH.GGGG,RFID,LAST,TIME
                            // $GPRMC...,XXYY,XXYY,GGHH.GGGG,LAST,TIME
                            // 
                            // The field at index 6 looks like the time
                            if (arrFields.Length == 9){
                                // Also has mV and must end partially with the time in seconds
                                string[] arrTime = arrFields[8].Split('.');
                                // In a nine-field report the last field must have exactly two
                                // digits after the point, for example "123456.00". This shows that
                                // the time field arrived complete.
                                if (arrTime.Length == 2 && arrTime[1].Length == 2){
                                    bSend = true;
                                }
                            }else{
                                // Was  the right length at least
                                bSend = true;
                            }
                        }else if (arrFields.Length == 6 && arrFields[1].Length == 4){
                            // $GPRMC...,XXYY,XXYY,GGHH.GGGG,RFID,LAST
                            bSend = true;
                        }else if(arrFields.Length == 2 && bHas7SegmentDisplay){
                            // $GPRMC...,VoltagemV,ACK
                            bSend = true;
                        }else if (arrFields.Length == 3 && arrFields[2].EndsWith("%")){
                            // $GPRMC...,VoltagemV,LEVEL%
                            bSend = true;
                        }else if (OnePacket){
                            // If none of the known layouts matched, one-packet mode sends whatever
                            // has arrived.
                            bSend = true;
                        }
                    }

                    if (bSend){
                        report = new SanavReport(m_strImei, m_rmc, arrFields);
                        // This also clears the IMEI parser, but m_strImei is kept.
                        Reset();
                    }
                }
            }

            return report;
        }
        
        /// <summary>
        /// Reset the parser
        /// </summary>
        public void Reset(){
            // The RMC, the tail buffer and both inner parsers are cleared together so that no
            // partial report carries over.
            m_rmc = null;
            m_cirTail.Reset();
            m_rmcParser.Reset();
            m_imeiParser.Reset();
        }

  
        /// <summary>
        /// All data not parsed yet.
        /// </summary>
        /// <returns></returns>
        public byte[] ReadBuffer(){
            return m_rmcParser.ReadBuffer();
        }
        
    }
}
