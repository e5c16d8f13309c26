using System.Collections.Generic;
using Jint;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Makes script engines and keeps a pool of shared ones. A shared engine is used by one run at
    /// a time: ScriptEvaluator acquires it, runs, puts its global scope back with
    /// Global.RestoreState() and releases it; the next run then gets a clean engine without the
    /// cost of building one. An engine that is never released (e.g. after an editor test run) is
    /// simply left to the garbage collector.
    /// </summary>
    public class JintEngineStore
    {
        private static JintEngineStore m_Singleton = null;
        private static object m_SingletonLock = new object();

        private Stack<JintEngine> m_stackFreeEngines = new Stack<JintEngine>();
        private object m_lockFreeEngines = new object();

        protected JintEngineStore()
        {
        }

        public static JintEngineStore GetSingleton()
        {
            if (m_Singleton == null)
            {
                lock (m_SingletonLock)
                {
                    if (m_Singleton == null)
                    {
                        m_Singleton = new JintEngineStore();
                    }
                }
            }
            return m_Singleton;
        }

        /// <summary>
        /// A new engine of the caller's own, not part of the pool.
        /// </summary>
        public JintEngine CreateEngine()
        {
            return new JintEngine();
        }

        /// <summary>
        /// A free shared engine, or a new one when all are in use.
        /// </summary>
        public JintEngine AcquireSharedEngine()
        {
            lock (m_lockFreeEngines)
            {
                if (m_stackFreeEngines.Count > 0)
                {
                    return m_stackFreeEngines.Pop();
                }
            }

            return CreateEngine();
        }

        /// <summary>
        /// Gives a shared engine back to the pool. The caller has restored its global state.
        /// </summary>
        public void ReleaseSharedEngine(JintEngine engine)
        {
            if (engine == null)
                return;

            lock (m_lockFreeEngines)
            {
                m_stackFreeEngines.Push(engine);
            }
        }
    }
}
