using System;
using System.Text;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// The unit's answer to an AT command (type 0x01): the answer text as it would come in ASCII
    /// format, e.g. "$GETPDS:OK".
    /// </summary>
    public class CydaTroBinaryATResponse : CydaTroBinaryBase
    {
        private CydaTroSentence m_sentence = null;

        public CydaTroBinaryATResponse(byte[] arrData) : base(arrData) { }

        /// <summary>
        /// The answer as a sentence, for the pending command.
        /// </summary>
        public CydaTroSentence AsciiSentence
        {
            get { return m_sentence; }
        }

        protected override void Parse(byte[] arrData)
        {
            try
            {
                base.Parse(arrData);
                SetMessageLength(6 + CydaTroBinaryParser.ParseUInt16(arrData, 4));
                string strText = Encoding.ASCII.GetString(arrData, 6, MessageLength - 6).TrimEnd('\r', '\n', '\0');
                m_sentence = new CydaTroSentence(Encoding.ASCII.GetBytes(strText + "\r\n"));
            }
            catch (Exception ex)
            {
                throw new FormatException("Could not parse binary AT response", ex);
            }
        }

        protected override byte[] Build()
        {
            throw new NotSupportedException("AT responses come from the unit only.");
        }
    }
}
