using System;

namespace Privitix.Profiling
{
    /// <summary>
    /// Interface to log target
    /// </summary>
    public interface ILogTarget
    {
        /// <summary>
        /// Templates and sort order for output. These are write-only.
        /// </summary>
        String TemplateHeader
        {
            set;
        }

        String TemplateLabel
        {
            set;
        }

        String TemplateFooter
        {
            set;
        }

        String Sort
        {
            set;
        }

        /// <summary>
        /// Print a calcchannel
        /// </summary>
        /// <param name="cc">The cc to print</param>
        void Print(CalcChannel cc);

        /// <summary>
        /// Print a cc, but cause no modification
        /// </summary>
        /// <param name="cc">The cc to print</param>
        void PrintPeek( CalcChannel cc );

        /// <summary>
        /// Drops temporary channel data.
        /// </summary>
        void ClearTemporaryChannelData();

        /// <summary>
        /// Print a string message on strChannel
        /// </summary>
        /// <param name="strChannel">Channel</param>
        /// <param name="strMessage">Message</param>
        void Print(String strChannel, String strMessage);
    }
}
