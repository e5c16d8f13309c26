using System;
using Privitix.Reflection;
using WelmeRel.Online.Directory.Service.DAO;
using Privitix.DAO;
using WelmeRel.Online.DAO;

using Privitix.Directory;
using Privitix.Message;

namespace WelmeRel.Online.Directory.Service
{
    /// <summary>
    /// This abstract base class is used to incorporate service plugins into WelmeRel Online. The service
    /// plugin should contain the logic for working with a service, instance of this plugin as a thread
    /// that is then contained by the service plugin manager. It is expected that a service will derive from this
    /// class and also make use of at least one type of an adapt request, and will contain at least on instance
    /// of a receiver adapter.
    /// </summary>
    [BaseType(Description = "Base class for loadable Service Plugins")]
    public abstract class ServicePlugin : TypeInstance
    {
        #region accessors

        /// <summary>
        /// Uses "as", so this is null if the factory gives another DAO type. Enabled and Install
        /// would then throw.
        /// </summary>
        private ServicePluginDAO m_DAO
        {
            get
            {
                return DaoBaseObject as ServicePluginDAO;
            }
        }

        #endregion accessors

        #region members

        /// <summary>
        /// Records whether Enabled was set before Install, so Install does not overwrite a value
        /// chosen by the caller.
        /// </summary>
        private bool m_bEnabledChanged = false;

        #endregion members

         #region constructor methods

        /// <summary>
        /// Instantiates a new instance of ServicePlugin
        /// </summary>
        protected ServicePlugin()
            : base()
        {
            // The factory supplies the DAO holding the service_plugin row and its enabled column.
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetServicePluginDAO());
        }
        #endregion constructor methods

        #region accessor methods

        /// <summary>
        /// Called to start the ServicePlugin
        /// </summary>
        public void Start()
        {
            // Call the overloaded start method for the actual instance
            // of the service
            OnStart();
        }
        /// <summary>
        /// Called to stop the ServicePlugin
        /// </summary>
        public void Stop()
        {
            // Start and Stop only forward to the subclass. There is no state tracking, so repeated
            // calls reach the subclass each time.
            OnStop();
        }

        #endregion

        #region ServicePlugin Accessor Methods/Properties

        ///<summary>
        /// <see cref="bool"/> indicating whether the service
        /// is enabled or not. Load the service plugin based
        /// on this flag.
        ///</summary>
        public bool Enabled
        {
            get
            {
                return m_DAO.Enabled;
            }

            // Any assignment counts as a change, even one to the current value, and it marks the
            // plugin as explicitly configured.
            set
            {
                m_DAO.Enabled = value;
                m_bEnabledChanged = true;
            }
        }

        #endregion // ServicePlugin Accessor Methods/Properties

        #region Abstract and Virtual Methods

        /// <summary>
        /// Called when the service plugin is about to be started as a service
        /// this method should contain all of the logic to start the service
        /// plugin
        /// </summary>
        protected abstract void OnStart();

        /// <summary>
        /// Called when the service plugin is about to be stopped this method should
        /// contain all of the logic necessary for properly stopping the service
        /// plugin. This method is expected to be overloaded by the derived class.
        /// </summary>
        protected abstract void OnStop();
        #endregion

        #region Override

        #region Helpers

        /// <summary>
        /// Called to install the service plugin
        /// </summary>
        /// <param name="typeInfo">Loadable type information of ServicePlugin</param>
        public override void Install(LoadableType typeInfo)
        {
            // A plugin installs disabled unless Enabled was assigned earlier. Setting Enabled here
            // also sets the flag.
            if (m_bEnabledChanged == false)
            {
                //Service should be disabled by default
                Enabled = false;           
            }

            // Links the row to its loadable type before base.Install and before saving.
            m_DAO.TypeID = typeInfo.ID;
            base.Install(typeInfo);
            // Saves the plugin row, including the enabled state and the type ID.
            this.Update();
        }
        #endregion

        #endregion

        #region helpers
        /// <summary>
        /// Convert a ServicePlugin to a smaller lightwheight 
        /// class that is used when loading them through remoting
        /// </summary>
        /// <returns></returns>
        public ServicePluginBag ToBag()
        {
            // Takes a snapshot. Later changes to the plugin do not reach the bag.
            return new ServicePluginBag(ID, Description, Enabled);
        }

        #endregion
    }
}
