/*
 * Builds the outgoing acknowledgement for a device login as a Jalneria frame with command 0x4000
 * and one result byte: 1 for accepted, 0 for refused. Parsing it from incoming data is not
 * supported.
 */
using System;
using Privitix.Nmea;

namespace WelmeRel.Jalneria
{
    //This is an outgoing message -> to acknowledge that a login has been successfull
    public class JalneriaTcpLoginAck : JalneriaTcpBase
    {
        public JalneriaTcpLoginAck(string strID, bool bOK)
        {
            m_bOK = bOK;
            m_strID = strID;
        }

        protected override Sentence BuildSentence()
        {
            JalneriaTcpBuilder builder = new JalneriaTcpBuilder();
            // The ID is set before ToSentence is called, because the builder does not rebuild on
            // an ID change alone.
            builder.SetID(m_strID);
            builder.SetCommand(0x4000);
            builder.AddData((byte)(m_bOK ? 1 : 0));
            return builder.ToSentence();
        }

        protected override void ParseSentence(Sentence sentence)
        {
            throw new NotImplementedException("JalneriaTcpLoginAck.ParseSentence() The method or operation is not implemented.");
        }

        bool m_bOK = false;
        string m_strID = null;

    }
}
