/*
 * Finds a post processor by its .NET type. Loadable type records read through a DAO are cached by
 * type name, and the matching record is loaded into a GatePostProcessor through TypeManager.
 * GetReader shares one instance until ClearSingleton drops it.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Online.DAO;
using Privitix.Reflection;
using Privitix.Threading;

namespace WelmeRel.Online.PostProcessing
{
    public class GatePostProcessorReader : TypeInstanceReader
    {
        public static GatePostProcessorReader GetReader()
        {
            // Created on first use; after ClearSingleton, the next call builds a new reader with
            // an empty cache.
            if (m_processorReader == null)
            {
                m_processorReader = new GatePostProcessorReader();
            }

            return m_processorReader;
        }

        public static void ClearSingleton()
        {
            m_processorReader = null;
        }


        private Dictionary<string, LoadableType> m_listProcessors = new Dictionary<string, LoadableType >();

        public GatePostProcessorReader()
        {
            this.DaoBaseObject = GateDAOFactory.GetDAOFactory().GetGatePostProcessorReaderDAO();
        }

        protected override int GetInstanceID(System.Collections.Generic.Dictionary<string, object> dicArguments)
        {
            // The value is unboxed straight to int, so a missing key throws KeyNotFoundException
            // and a boxed value of another numeric type throws InvalidCastException.
            return (int)dicArguments["post_processor_id"];
        }

        // GatePostProcessor
        public GatePostProcessor GetPostProcessor(Type typeProcessor)
        {
            GatePostProcessor processor = null;

            // Locks on this reader so that cache reads and refills do not interleave.
            using (TimedLock lk = TimedLock.Lock(this))
            {
                LoadableType? lt = null;

                // The cache is keyed by Type.FullName, which is matched against each record's
                // TypeName.
                if (m_listProcessors.ContainsKey(typeProcessor.FullName))
                {
                    lt = m_listProcessors[typeProcessor.FullName];
                }
                else
                {
                    // On a miss, every loadable type is reloaded and stored, overwriting existing
                    // entries. An unknown type is not remembered, so each lookup for it reloads
                    // the list again.
                    foreach (LoadableType type in LoadLoadableTypes)
                    {
                        m_listProcessors[type.TypeName] = type;
                    }

                    if (m_listProcessors.ContainsKey(typeProcessor.FullName))
                    {
                        lt = m_listProcessors[typeProcessor.FullName];
                    }
                }

                // Only the type record is cached: TypeManager.Load runs on each call that finds a
                // record, and null is returned when no record matches.
                if (lt.HasValue)
                {
                    processor =  (GatePostProcessor)TypeManager.Load(lt.Value);
                }
            }

            return processor;
        }

       
        private static GatePostProcessorReader m_processorReader = null;

        static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    }
}
