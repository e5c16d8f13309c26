using System;
using Privitix.Nmea;

namespace WelmeRel.CydaTro
{
    public class CydaTroER : CydaTroBase
    {
        private int m_iErrorCode = 0;

        public CydaTroER(CydaTroSentence sentence) : base (sentence) { }
        
        
        public int ErrorCode
        {
            get
            {
                return m_iErrorCode;
            }
        }

        /// <summary>
        /// Tests if sentence is a CydaTroER sentence
        /// </summary>
        /// <param name="sentence">Sentence to test</param>
        /// <returns>true if sentence is a CydaTroER sentence, otherwise false</returns>
        public static bool IsER(CydaTroSentence sentence)
        {
            // Covers both the "$ER" prefix and a bare "ERROR" reply.
            return sentence != null && (sentence.Prefix == "$ER" || sentence.GetCommand() == "ERROR");
        }

        #region ISentenceClass Members

        protected override Sentence BuildSentence()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        protected override void ParseSentence(Sentence sentence)
        {
            // The error code is taken from field 1.
            m_iErrorCode = Parser.ParseNmeaInt(sentence.GetField(1));
        }

        #endregion
    }
}
