namespace WelmeRel.Sanav
{
    /// <summary>
    /// The control message SanavCtrlBuilder frames as "#field0,field1,...*": field indexes of the
    /// credentials, the function and its parameters, and the function codes the commands send.
    /// </summary>
    public static class SanavCtrlMsg
    {
        // Field indexes
        public const int Username = 0;
        public const int Password = 1;
        public const int Function = 2;
        public const int Param1 = 3;
        public const int Param2 = 4;
        public const int Param3 = 5;
        public const int Param4 = 6;

        // Functions
        /// <summary>APN, GPRS username and GPRS password.</summary>
        public const string SetupGPRS = "GPRS";
        /// <summary>The second phone number list: the number the device answers by SMS.</summary>
        public const string SMSNumberList2 = "SMSLIST2";
        /// <summary>Server "address:port" for TCP/UDP reports.</summary>
        public const string SetupGPRSServer = "SERVER";
        /// <summary>Server URL for HTTP reports.</summary>
        public const string SetupProxy = "PROXY";
        /// <summary>Report transport, a code of SanavCtrlBuilder.BuildSanavTransport.</summary>
        public const string SetupProtocol = "PROTOCOL";
        /// <summary>One position report.</summary>
        public const string PollPosition = "POLL";
        /// <summary>Report interval, battery saving interval (and distance intervals); 0,0 stops.</summary>
        public const string SetupTracking = "TRACK";
    }
}
