using System.Collections.Generic;

namespace WelmeRel.Online.PostProcessing
{
    /// <summary>
    /// This class represents an data reader extended with the functionaltiy 
    /// to generate and dynamic add post processor results , such as fatpoints
    /// to the current dataset
    /// 
    /// </summary>
    public abstract class GateDataReader : Privitix.DAO.BOReaderBase
    {
        /// <summary>
        /// Registers a post porcessor to be used to 
        /// dynamicly add data to the current dataset
        /// </summary>
        /// <param name="processor"></param>
        protected void RegisterPostProcessor(GatePostProcessor processor)
        {
            m_postProcessor = processor;
        }

        /// <summary>
        /// Returns the post processor if registered
        /// </summary>
        protected GatePostProcessor PostProcessor
        {
            get
            {
                return m_postProcessor;
            }
        }


        /// <summary>
        /// Process the current data set.
        /// This works only if a processor is registered
        /// </summary>
        /// <returns></returns>
        virtual protected Dictionary<int, PostProcessingResult> Process()
        {
            return m_postProcessor.Process();
        }

        protected GateDataReader()
        {
        }

        private GatePostProcessor m_postProcessor = null;
    }
}
