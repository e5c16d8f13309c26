namespace Privitix.Nmea.Command
{
    public class StartTracking : FRCMD {

        /// <summary>
        /// A zero filter or a false Motion is left out instead of sent. This command therefore
        /// never tells a device 0 or false; those settings are simply absent.
        /// </summary>
        public StartTracking(ROUTE route, string strTransport, string strTransport2, int iTimeFilter, int iSmsTimeFilter, bool bMotion) : base(null, "_StartTracking") {
            // Set route
            this.SetRoute(route);

            // Transport
            if(strTransport != null)
                this.AddSentence(new FRVAL("Transport", strTransport));

            // Second Transport
            if(strTransport2 != null)
                this.AddSentence(new FRVAL("Transport2", strTransport2));

            // Only ask for TimeFilter when it is set
            if(iTimeFilter != 0)
                this.AddSentence(new FRVAL("TimeFilter", iTimeFilter));

            // Only ask for SmsTimeFilter if it is set
			if(iSmsTimeFilter != 0)
				this.AddSentence(new FRVAL("SmsTimeFilter", iSmsTimeFilter));

            // Only ask for Motion if it is true
			if (bMotion == true)
				this.AddSentence(new FRVAL("Motion", bMotion));
		}

        /// <summary>
        /// This shorter form sends neither SmsTimeFilter nor Motion.
        /// </summary>
        public StartTracking(ROUTE route, string strTransport, string strTransport2, int iTimeFilter) : this(route, strTransport, strTransport2, iTimeFilter, 0, false) { }
    }
}
