/*
 * Runs one link script against one gate message for a user, exposing the session, the track point
 * and a changed-field view to the script. Run stores the message's inputs in fields that the
 * exposed objects read, then executes the script. Unless this is a test run, it then saves the
 * link items the script created and hands each generated link record to the queued writer. The
 * step limit for scripts is read from site settings once per process.
 */
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Geo;
using Privitix.Link;
using Jint;
using Privitix.Scripting;
using WelmeRel.Online.Message;
using WelmeRel.Online.Scripting;
using Privitix.Directory;
using Jint.Parser;
using Privitix.Profiling;
using System;

namespace WelmeRel.Online.Link.Scripting
{
    public class LinkScriptEvaluator : ScriptEvaluator
    {
        /// <summary>
        /// Set once in the static constructor: 200 unless site settings hold LinkScriptMaxSteps.
        /// </summary>
        protected static readonly int MAX_STEPS;
        private GateUser m_user;
		private GateMessage m_message;
        private LinkScriptBag m_linkScript = null;

        /// <summary>
        /// This dictionary always exists, possibly with zero values
        /// </summary>
        private LinkGateMessageRecordsExposable m_currentInputRecords = new LinkGateMessageRecordsExposable(null);
        private TrackPoint m_currentTrackPoint = null;
        /// <summary>
        /// Records accumulate across calls to Run; each is removed only once the queued writer
        /// accepts it.
        /// </summary>
        private List<LinkRecord> m_listGeneratedRecords = new List<LinkRecord>();
        private List<LinkItem> m_listGeneratedLinkItems = new List<LinkItem>();

        static LinkScriptEvaluator()
        {
            MAX_STEPS = 200;
            // Any failure reading or casting the setting leaves the default in place.
            try
            {
                SiteSettings ss = SettingsManager.GetSiteSettings();
                object steps = ss.GetValue("LinkScriptMaxSteps");
                if (steps != null)
                    MAX_STEPS = (int)steps;
            }
            catch (Exception)
            {
            }
            m_nlog.Info("LinkScriptMaxSteps: {0}", MAX_STEPS);

            LoadExtenders<LinkScriptEvaluator>();
        }

        protected override void Initialize()
        {
			// Each factory reads the evaluator's fields when it is invoked, not when it is
			// registered, so it sees the values stored by the latest Run.
			this.Expose("session", delegate() { return new LinkSessionExposable(m_user, this.Engine.Global, m_message, m_listGeneratedRecords, m_listGeneratedLinkItems); });
            this.Expose("trackPoint", delegate() { return new WelmeRel.Online.Scripting.TrackPointExposable(Engine.Global, m_currentTrackPoint); });
            this.Expose("fields", delegate() { return m_currentInputRecords; });

            base.Initialize();
        }

        public List<LinkRecord> GeneratedRecords
        {
            get
            {
                return m_listGeneratedRecords;
            }
        }

        public List<LinkItem> GeneratedLinkItems
        {
            get
            {
                return m_listGeneratedLinkItems;
            }
        }

        protected override void m_StartProfiling()
        {
            if (m_linkScript != null && m_linkScript.ID > 0)
            {
                ProfilerManager.Profile("LinkScript", m_linkScript.Name);
            }
        }

        protected override void m_EndProfiling()
        {
            ProfilerManager.EndProfile("LinkScript");
        }

        protected override int m_GetMaxSteps()
        {
            // Remember link script can be triggered by both TSIP and NMEA
            return MAX_STEPS;
        }

        /// <summary>
        /// Runs a linksript for a exact welmerel message 
        /// </summary>
        /// <param name="iOnlyForNamespaceID">If 0, then once successfully evaluated may generate any namespace</param>
        public int Run(LinkScriptBag asc, GateUser user, GateMessage gm, int iOnlyForNamespaceID)
        {
            // Friendly access of 1-level deep extensions
            m_currentTrackPoint = gm.TrackPoint;
            m_currentInputRecords = new LinkGateMessageRecordsExposable(gm.Records);
            m_user = user;
			m_message = gm;
            m_linkScript = asc;

            // Link items are reset on each run but generated records are not, so records the
            // writer refused earlier are retried here.
            m_listGeneratedLinkItems.Clear();
            Run(asc);

            // Counted before the namespace filter and before writing. The result therefore
            // includes records later dropped for another namespace and any carried over from
            // earlier calls.
            int result = m_listGeneratedRecords.Count;

            // Filter out newly generated link records according to specified namespace ID
            if (iOnlyForNamespaceID > 0)
            {
                // For example, with namespace 3 requested, records in namespaces 3 and 4 leave
                // only the one in namespace 3.
                m_listGeneratedRecords.RemoveAll(delegate(LinkRecord x)
                {
                    return x.Namespace.ID != iOnlyForNamespaceID;
                });
            }

            if (!m_bIsTestRun)
            {
                m_listGeneratedLinkItems.ForEach(delegate(LinkItem li)
                {
                    li.Update();  
                });

                // The index advances only when AddRecord returns false, which happens when the
                // queue lock times out. Accepted records are removed, so the list keeps just the
                // refused ones.
                for (int i = 0; i < m_listGeneratedRecords.Count; )
                {
                    if (QueuedLinkRecordWriter.AddRecord(m_listGeneratedRecords[i]))
                        m_listGeneratedRecords.RemoveAt(i);
                    else
                        i++;
                }
            }

            return result;
        }


        public void TestRun(LinkScriptBag asc, List<LinkRecord> listTestRecords, GateUser user, GateMessage gm)
        {
            m_bIsTestRun = true;
            // The test flag skips saving items and records, so the generated records stay readable
            // through GeneratedRecords.
            Run(asc, user, gm, 0);
        }

		#region Extension management

		public abstract class Extender : Extender<LinkScriptEvaluator>
		{
			public Extender(LinkScriptEvaluator evaluator)
				: base(evaluator)
			{
			}
		}

		#endregion
    }
}
