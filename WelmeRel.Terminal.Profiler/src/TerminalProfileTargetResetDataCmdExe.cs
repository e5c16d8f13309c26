/*
 * Handles the "_TerminalProfileReset" system command, which carries no parameters, so incoming
 * sentences are ignored and all work happens in Commit. Commit resets the terminal profiling
 * target when one is registered, then replies with a return record whose count is zero.
 */
using System;
using Privitix.Nmea;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using Privitix.Profiling;

namespace WelmeRel.Terminal.Profiler
{
    /// <summary>
    /// Class that represenets the command "_TerminalProfileReset"
    /// </summary>
    [Loadable(Installable = true, Description = "Resets Flush Items in Memory")]
    public class TerminalProfileTargetResetDataCmdExe : SystemCmd
    {
        private bool m_bCurrent;

        public override void Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
        }

        public override void Rollback()
        {
        }

        public override void Commit()
        {
            TerminalProfilingTarget target = ProfilerManager.GetTarget(typeof(TerminalProfilingTarget)) as TerminalProfilingTarget;
            if (target != null)
            {
                target.Reset();
            }
            // Sent outside the null check, so the caller gets a reply even when no target was
            // found to reset.
            NmeaConnection.WelmeRelToProtocol(new FRRET(User.SYSTEM_USERNAME, "_TerminalProfileReset", 0));
        }

        public override string Name
        {
            get { return "_TerminalProfileReset"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
