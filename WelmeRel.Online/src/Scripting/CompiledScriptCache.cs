/*
 * Keeps one process-wide cache that maps script text to the Jint Program compiled from it, so each
 * distinct text is parsed once. Callers get the instance from GetCompiledScriptCache and pass a
 * script or a script container to CompileThroughCache. Lookups share a reader lock, and a miss
 * upgrades to a writer lock to compile and store the result. A timer empties the whole cache under
 * the writer lock, and ClearSingleton drops the instance so the next lookup builds a fresh one
 * with an empty cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Jint.Expressions;
using Jint;
using NLog;
using Privitix.Profiling;
using Privitix.Scripting;
using Privitix.Threading;

namespace WelmeRel.Online.Scripting
{
        public class CompiledScriptCache
        {
                /// <summary>
                /// Keyed by the full script text, so two scripts that differ by a single character
                /// are compiled and stored separately; every access goes through m_rwLock.
                /// </summary>
                protected Dictionary<string, Program> m_cache = new Dictionary<string, Program>();
                private ReaderWriterLock m_rwLock = new ReaderWriterLock();
                protected static CompiledScriptCache m_Singleton = null;
                protected static object m_SingletonLock = new object();
                protected Timer m_clearTimer = null;

                protected CompiledScriptCache()
                {
                        // A due time of 0 fires m_clear once right away, then every 3600000*24 ms,
                        // which is 86,400,000 ms or 24 hours.
                        m_clearTimer = new Timer(new TimerCallback(m_clear), null, 0, 3600000*24);
                }

                public static CompiledScriptCache GetCompiledScriptCache()
                {            
                        // The unlocked check skips the lock once the instance exists. The check
                        // repeated inside the lock stops two threads that both saw null from each
                        // creating an instance.
                        if (m_Singleton == null)
                        {
                                using (TimedLock.Lock(m_SingletonLock))
                                {
                                        if (m_Singleton == null)
                                        {
                                                m_Singleton = new CompiledScriptCache();
                                        }
                                }
                        }
                        return m_Singleton;
                }

                /// <summary>
                /// After this, GetCompiledScriptCache creates a new instance with an empty cache
                /// and its own timer.
                /// </summary>
                public static void ClearSingleton()
                {
                        using (TimedLock.Lock(m_SingletonLock))
                        {
                                m_Singleton = null;
                        }
                }

                protected void m_clear(object o)
                {
                        // Waits with no timeout, so a clear is never skipped while readers hold
                        // the lock.
                        m_rwLock.AcquireWriterLock(Timeout.Infinite);
                        try
                        {
                                m_cache.Clear();
                        }
                        finally
                        {
                                m_rwLock.ReleaseWriterLock();
                        }
                }

                public Program CompileThroughCache(IScriptContainer sc)
                {
                        return CompileThroughCache(sc.Script);
                }

                public Program CompileThroughCache(string strScript)
                {
                        Program prog = null;

                        // A null strScript makes the Dictionary lookup below throw
                        // ArgumentNullException.
                        using (TimedReaderWriterLock.ReaderLock(m_rwLock))
                        {
                                // Look for the key-value pair in the cache dictionary.
                                if (!m_cache.ContainsKey(strScript))
                                {                                
                                        using (TimedReaderWriterLock.UpgradeToWriterLock(m_rwLock))
                                        {
                                                // Checked again because another thread may have
                                                // compiled and added the same text while this one
                                                // waited for the writer lock. Without this check,
                                                // Add would throw on the duplicate key.
                                                if (!m_cache.ContainsKey(strScript))
                                                {
                                                        ProfilerManager.Profile("Jint", "JintCompile");
                                                        try
                                                        {
                                                                prog = JintEngine.Compile(strScript, false);
                                                        }
                                                        catch (Exception e)
                                                        {
                                                                // On a parse failure nothing is stored, so the next
                                                                // call with the same text tries to compile again.
                                                                throw new JintException("An unexpected error occured while parsing the script", e);
                                                        }
                                                        finally
                                                        {
                                                                // Runs on success and on failure, so every Profile
                                                                // call is paired with an EndProfile.
                                                                ProfilerManager.EndProfile("Jint");
                                                        }

                                                        m_cache.Add(strScript, prog);
                                                }
                                                else
                                                {
                                                        m_cache.TryGetValue(strScript, out prog);
                                                }
                                        }
                                }
                                else
                                {
                                        m_cache.TryGetValue(strScript, out prog);
                                }
                        }

                        return prog;
                }

                
        }
}
