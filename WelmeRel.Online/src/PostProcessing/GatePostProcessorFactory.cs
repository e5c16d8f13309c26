/*
 * Provides a process-wide GatePostProcessorFactory instance that passes post processor lookups on
 * to the GatePostProcessorReader singleton.
 */
using System;
using WelmeRel.Online.PostProcessing.DAO;
using Privitix.Threading;


namespace WelmeRel.Online.PostProcessing
{
    public class GatePostProcessorFactory
    {
        public static GatePostProcessorFactory GetFactory()
        {
            return m_postProcFac;
        }

        public static void ClearCache()
        {
            // Replaces the shared instance under a TimedLock on the type. The factory holds no
            // cache of its own, so the reader's type cache is untouched.
            using (TimedLock lk = TimedLock.Lock(typeof(GatePostProcessorFactory)))
            {
                m_postProcFac = new GatePostProcessorFactory();
            }
        }

        

        public GatePostProcessor GetPostProcessor(Type processorType)
        {
            return GatePostProcessorReader.GetReader().GetPostProcessor(processorType);
        }

        public GatePostProcessorFactory()
        {            
        }
        
        private static GatePostProcessorFactory m_postProcFac = new GatePostProcessorFactory();
    }
}
