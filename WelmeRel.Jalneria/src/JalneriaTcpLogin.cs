using System;
using Privitix.Nmea;

namespace WelmeRel.Jalneria
{
    //This message registers the login with the server. 
    //User NEEDS to answer with a login acknowledge.
    //Can either be sent as a RmcPos Sentence or Status Sentence with Command = 0x9999 followed by a rmc pos
    public class JalneriaTcpLogin : JalneriaTcpBase
    {
        public JalneriaTcpLogin(JalneriaTcpSentence sen)
            :base(sen)
        { }

        public static bool IsLogin(JalneriaTcpSentence sen)
        {
            return sen != null && sen.Command == 0x5000; //20480
        }

        protected override Privitix.Nmea.Sentence BuildSentence()
        {
            throw new NotImplementedException("JalneriaTcpLogin.BuildSentence() The method or operation is not implemented.");
        }

        protected override void ParseSentence(Sentence sentence)
        {
            JalneriaTcpSentence sen = sentence as JalneriaTcpSentence;
            if (!IsLogin(sen))
                throw new FormatException("Not a Jalneria Login sentence " + sentence);
        }
    }
}
