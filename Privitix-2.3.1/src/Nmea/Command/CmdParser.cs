namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Puts sentences back together into commands: an $FRCMD or $FRRET and the sentences it
    /// announces become one GenericCmd (GenericCmdFound); an $FRERR outside a command is reported
    /// by ErrorFound. Other sentences outside a command are dropped.
    /// </summary>
    public class CmdParser
    {
        public delegate void GenericCmdFoundHandle(CmdParser parser, GenericCmd cmd);
        public delegate void ErrorFoundHandle(CmdParser parser, FRERR err);

        public event GenericCmdFoundHandle GenericCmdFound;
        public event ErrorFoundHandle ErrorFound;

        /// <summary>
        /// The command whose sentences are still coming in, null between commands.
        /// </summary>
        private GenericCmd m_cmdCurrent = null;

        /// <summary>
        /// Drops the command still being put together, so the next sentence starts afresh.
        /// </summary>
        public void Reset() {
            m_cmdCurrent = null;
        }

        /// <summary>
        /// Takes the next sentence of the stream.
        /// </summary>
        public void WriteSentence(Sentence sentence) {
            if(sentence == null) {
                return;
            }

            if(m_cmdCurrent != null) {
                // Any sentence, an FRERR too, is an argument of the command in progress.
                m_cmdCurrent.AddArgument(sentence);
            } else if(FRCMD.IsFRCMD(sentence) || FRRET.IsFRRET(sentence)) {
                m_cmdCurrent = new GenericCmd(sentence);
            } else if(FRERR.IsFRERR(sentence)) {
                ErrorFoundHandle handlerErr = ErrorFound;
                if(handlerErr != null) {
                    handlerErr(this, new FRERR(sentence));
                }
            }

            if(m_cmdCurrent != null && m_cmdCurrent.Completed) {
                GenericCmd cmd = m_cmdCurrent;
                m_cmdCurrent = null;

                GenericCmdFoundHandle handler = GenericCmdFound;
                if(handler != null) {
                    handler(this, cmd);
                }
            }
        }
    }
}
