using System;
using System.Collections.Generic;
using Privitix.Reflection;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Online.DAO;


namespace WelmeRel.Online.PostProcessing
{
    /// <summary>
    /// Base class for all post porcessors to the GPS track data
    /// 
    /// This class can be loaded and installed dynamicly using 
    /// the new reflection api.
    /// </summary>
    [BaseType (Description="Base Class for ILoadable GatePostProcessors")]
    public abstract class GatePostProcessor : ILoadable
    {
        public abstract string Name
        {
            get;
        }

        public abstract string Description
        {
            get;
        }

        public abstract Dictionary<int, PostProcessingResult> Process();


        protected GatePostProcessor() : this(-1){}
        // protected id
        protected GatePostProcessor(int iID)
        {
            m_iID = iID;
        }

        // ID
        public int ID
        {
            get { return m_iID; }
        }

        #region ILoadable Members

        /// <summary>
        /// Called when a LoadableType is loaded.
        ///  
        /// When a ILoadable object is loaded the TypeManager will
        /// call this function. The db id of the type is filled in 
        /// and can be used by the instance to load it's own instance 
        /// id and / or settings.
        /// 
        /// </summary>
        /// <param name="args">Info about the type </param>
        /// <returns></returns>
        virtual public void Load(LoadableType args)
        {
            m_iID = args.InstanceID;
        }

        // Ensure there's a GatePostProcessor
        virtual public void Install(LoadableType typeInfo)
        {
            if(GatePostProcessorReader.GetReader().GetPostProcessor (this.GetType()) ==  null)
            {
                // create GatePostProcessorDAO
                GatePostProcessorDAOSQL dao = GateDAOFactory.GetDAOFactory().GetGatePostProcessorDAO();

                dao.Name = Name;
                dao.Description =  Description;
                // Links the row to the loadable type so GatePostProcessorReader can find it again
                // by type name.
                dao.TypeID = typeInfo.ID;

                // insert
                dao.Update();
            }
        }

        virtual public void Upgrade(LoadableType typeInfo)
        {
        }

        virtual public List<Type> Dependencies
        {
            get
            {
                return null;
            }
        }

        #endregion

        private int m_iID = -1;
    }
}
