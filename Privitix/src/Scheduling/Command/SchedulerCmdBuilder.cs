using Privitix.Nmea;

/*
 * Important: Keep in sync with FRCMD from common-net
 */

namespace Privitix.Scheduling.Command
{
    /// <summary>
    /// Builder class to create commands ready to be sent onto the command sender.
    /// </summary>
    public class SchedulerCmdBuilder : FRCMD
    {
        //===============================================================
        #region Public methods and properties
        //===============================================================
        /// <summary>
        /// Initializes a new instance of the <see cref="T:SchedulerCmdBuilder"/> class.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Constructs a scheduler command addressed to the scheduler named
        /// <see paramref="strScheduler"/>.</para>
        /// </remarks>
        public SchedulerCmdBuilder(string strScheduler)
            : base(null, "_SchedulerCmd", 0)
        {
            // The command always carries the scheduler name as a "name" value, so only the named
            // scheduler acts on it.
            AddSentence(new FRVAL("name", strScheduler));
        }
        //===============================================================
        #endregion
    }
}
