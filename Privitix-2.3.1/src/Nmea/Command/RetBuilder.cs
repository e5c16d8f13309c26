/*
 * Builds a reply for a named command. Callers add int, string or bool parameters and generic or
 * typed sentences in the order they should appear. Each method forwards to the matching inherited
 * FRRET method.
 */
namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Summary description for RetBuilder.
    /// </summary>
    public class RetBuilder : FRRET
    {
        public RetBuilder(string strCommandName, ParameterType paramType) : base(null, strCommandName, paramType, 0) {}

        public void AddRetParameter(int iParam) {
            AddParameter(iParam);
        }

        public void AddRetParameter(string strParam) {
            AddParameter(strParam);
        }

        public void AddRetParameter(bool bParam) {
            AddParameter(bParam);
        }

        public void AddRetSentence(Sentence sentenceGeneric) {
            AddSentence(sentenceGeneric);
        }

        public void AddRetSentence(NmeaBase sentenceTyped) {
            AddSentence(sentenceTyped);
        }
    }
}
