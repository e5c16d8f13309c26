using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Acknowledgement of a command ("+ACK:GTxxx"). It carries no position or status; the
    /// protocol hands the sentence to the pending command.
    /// </summary>
    public class LanmeRaACK : LanmeRaBase
    {
        public LanmeRaACK(LanmeRaSentence sSen) : base(sSen) { }

        protected override void ParseSentence(Sentence sentence)
        {
        }
    }
}
