/*
 * Handles the "_TerminalProfileFlushItems" system command. Incoming sentences are scanned for a
 * "current" value. On Commit, the terminal profiling target is looked up and peeked, and its flush
 * list is turned into sentences. A return record with the sentence count goes out first, then each
 * sentence in order, so the receiver knows how many follow. If no such target is found, Commit
 * sends nothing.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using Privitix.Profiling;

namespace WelmeRel.Terminal.Profiler
{
    /// <summary>
    /// Class that represenets the command "_TerminalProfileFlushItems"
    /// </summary>
    [Loadable(Installable = true, Description = "Get List of Flush Items in Memory")]
    public class TerminalProfileFlushItemsCmdExe : SystemCmd
    {
        private bool m_bCurrent;

        public override void Begin()
        {        
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL d = new FRVAL(sentence);
                if (d.IsName("current"))
                {
                    // Only an integer equal to 1 sets the flag, so "0" or "2" clear it, and
                    // non-numeric text makes int.Parse throw.
                    m_bCurrent = (int.Parse(d.Value) == 1);
                }
            }
        }

        public override void Rollback()
        {
        }

        public override void Commit()
        {
            // The as cast yields null when the lookup returns nothing or an object of another
            // type, and the check below relies on that.
            TerminalProfilingTarget target = ProfilerManager.GetTarget(typeof(TerminalProfilingTarget)) as TerminalProfilingTarget;

            if (target != null)
            {                
                ProfilerManager.Peek(target);
                FlushList flushList = target.FlushData;
                System.Collections.Generic.List<Sentence> sentenceList = flushList.ToNmeaSentenceList();

                // Return Info
                NmeaConnection.WelmeRelToProtocol(new FRRET(User.SYSTEM_USERNAME, "_TerminalProfileFlushItems", sentenceList.Count));

                // Send all sentences
                for (int i = 0; i < sentenceList.Count; i++)
                {
                    NmeaConnection.WelmeRelToProtocol(sentenceList[i]);
                }
            }
        }

        public override string Name
        {
            get { return "_TerminalProfileFlushItems"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
