/*
 * Holds a command built up from received sentences and reads named values from it. Completed is
 * true once AddedSentenceCount reaches the expected SentenceCount, so AddArgument is called per
 * arriving sentence until then.
 */
namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Summary description for GenericCmd.
    /// </summary>
    public class GenericCmd : CmdBase
    {
        public GenericCmd(Sentence sentence) : base(sentence) {
        }

        internal void AddArgument(Sentence sentence) {
            this.AddSentence(sentence);
        }

        internal bool Completed {
            get {
                return (SentenceCount == AddedSentenceCount);
            }
        }

        public string GetValue(string strName) {
            Sentence frval = null;
            int i = 0;
            string strRet = null;
            // ToSentence(i++) is read until it returns null. Field 1 is matched against strName
            // ignoring case, and the first match wins. If no FRVAL matches, null is returned.
            while((frval = this.ToSentence(i++)) != null) {
                if(FRVAL.IsFRVAL(frval) && string.Compare(frval.GetField(1), strName, true) == 0) {
                    strRet = frval.GetField(2);
                    break;
                }
            }

            return strRet;
        }
    }
}
