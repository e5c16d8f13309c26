using System;
using Privitix.Nmea;

namespace WelmeRel.CydaTro
{
    public class CydaTroOK : CydaTroBase
    {
        public CydaTroOK(CydaTroSentence sentence) : base(sentence) { }

        /// <summary>
        /// Tests if sentence is a CydaTroOK sentence
        /// </summary>
        /// <param name="sentence">Sentence to test</param>
        /// <returns>true if sentence is a CydaTroOK sentence, otherwise false</returns>
        public static bool IsOK(CydaTroSentence sentence)
        {
            // Accepts "$OK" and "OK" prefixes as well as an "OK" command. Acknowledgements carry
            // no fields to parse.
            return sentence != null && (sentence.Prefix == "$OK" || sentence.Prefix == "OK" || sentence.GetCommand() == "OK");
        }

        #region ISentenceClass Members

        protected override Sentence BuildSentence()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        protected override void ParseSentence(Sentence sentence)
        {
        }

        #endregion
    }
}
