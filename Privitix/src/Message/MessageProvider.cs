using System;

using Privitix.Message.DAO;

using Privitix.Reflection;
using Privitix.Configuration;

namespace Privitix.Message
{
    /// <summary>
    /// Represents a message provider configuration, such as
    /// http. Most important with this class is the pulic delgate
    /// MessageReceivedHandler which other components (such as the server)
    /// can subscribe to.
    /// </summary>
    [BaseType(Description="Message Provider")]
    public abstract class MessageProvider : TypeInstance
    {
        public delegate void MessageReceivedHandler(MessageProvider msgProvider, ProviderMessage msgIncomming);

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Handle to the MessageProviderSettings
        /// </summary>
        private MessageProviderSettings m_msgProvSettings = null;

        /// <summary>
        /// Is the MP instantiated
        /// </summary>
        private bool m_bIsStarted = false;


        #region Constructors

        /// <summary>
        /// Constructor. Create an empty message provider item.
        /// </summary>
        protected MessageProvider()
        {
            SetDaoObject(MessageDAOFactory.GetDAOFactory().GetProviderDAOSQL());
        }

        protected virtual ProviderDAOSQL DAO
        {
            get
            {
                return (ProviderDAOSQL)DaoBaseObject;
            }
        }

        #endregion

        #region Public properties
        /// <summary>
        /// Id of this object
        /// </summary>
        public override int ID
        {
            get { return base.ID; }
        }

        /// <summary>
        /// Prover name
        /// </summary>
        public string Name
        {
            get
            {
                return DAO.Name;
            }

            set
            {
                DAO.Name = value;
            }
        }

        /// <summary>
        /// Is the provider enabled or not. 
        /// </summary>
        public bool Enabled
        {
            get
            {
                return DAO.Enabled;
            }

            set
            {
                DAO.Enabled = value;
            }
        }

        /// <summary>
        /// URL to call if this is a TCP connection. 
        /// </summary>
        public string Url
        {
            get
            {
                return DAO.Url;
            }

            set
            {
                DAO.Url = value;
            }
        }

        /// <summary>
        /// Username to use when accessing data. For example
        /// when accessing the web service
        /// </summary>
        public virtual string Username
        {
            get
            {
                return DAO.Username;
            }

            set
            {
                DAO.Username = value;
            }
        }

        /// <summary>
        /// Password to use when accessing data. For example when accessing
        /// the web service.
        /// </summary>
        public virtual string Password
        {
            get
            {
                return DAO.Password;
            }

            set
            {
                DAO.Password = value;
            }
        }

        /// <summary>
        /// Time interval between calls. Only useful for the web service and COM ports.
        /// Not used for socket connections.
        /// </summary>
        public int CallInterval
        {
            get
            {
                return DAO.CallInterval;
            }

            set
            {
                DAO.CallInterval = value;
            }
        }

        /// <summary>
        /// Value that can be used differently dependent on the type of 
        /// message provider. For example it is the base port number for 
        /// Socket Instances
        /// </summary>
        public virtual long CustomLong
        {
            get
            {
                return DAO.CustomLong;
            }

            set
            {
                DAO.CustomLong = value;
            }
        }

        /// <summary>
        /// Value that can be used diferently depending on the provider. 
        /// In the case this is a TcpIp instance this holds the value that are 
        /// used to decode incoming messages. It is derives from IMessageDecoderFactory
        /// </summary>
        public string CustomString
        {
            get
            {
                return DAO.CustomString;
            }

            set
            {
                DAO.CustomString = value;
            }
        }

        /// <summary>
        /// Call timeout
        /// </summary>
        public int CallTimeout
        {
            get
            {
                return DAO.CallTimeout;
            }

            set
            {
                DAO.CallTimeout = value;
            }
        }


        /// <summary>
        /// The route label to use when sending messages to other parts (servers) 
        /// of the iProtector/WelmeRel system.
        /// </summary>
        public string RouteLabel
        {
            get
            {
                return DAO.RouteLabel;
            }

            set
            {
                DAO.RouteLabel = value;
            }
        }

        /// <summary>
        /// Is this the default provider where searches are targeted?
        /// </summary>
        public bool DefaultProvider
        {
            get
            {
                return DAO.DefaultProvider;
            }

            set
            {
                DAO.DefaultProvider = value;
            }
        }

        /// <summary>
        /// Creation date of this message provider.
        /// </summary>
        public DateTime Created
        {
            get
            {
                return DAO.Created;
            }
        }

        /// <summary>
        /// Is this m.p started or not?
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return m_bIsStarted;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Gets a MessageProvider object from the database that is specified by the provider name.
        /// </summary>
        /// <param name="strName">Specified by the provider name.</param>
        public void LoadByName(string strName)
        {
            DAO.LoadByName(strName);
        }
        #endregion

        #region Event handling
        /// <summary>
        /// Event fired when a message is received by the message provider.
        /// </summary>
        public event MessageReceivedHandler MessageReceived;


        /// <summary>
        /// Starts the message provider.
        /// </summary>
        public void Start()
        {
            // IsStarted is set only after DoStart returns; if it throws, the provider stays marked
            // as stopped.
            m_nlog.Info("Starting... {0}", this);
            DoStart();
            m_bIsStarted = true;
        }

        protected abstract void DoStart();

        /// <summary>
        /// Stops the message provider.
        /// </summary>
        public void Stop()
        {
            m_nlog.Info("Stopping... {0}", this);
            DoStop();
            m_bIsStarted = false;
        }

        protected abstract void DoStop();


        /// <summary>
        /// Called by the subclassed message provider if a message is received.
        /// Propagates the received message to any subscribers of the event.
        /// </summary>
        /// <param name="msgIncomming">Received message</param>
        protected virtual void OnMessageReceived(ProviderMessage msgIncomming)
        {
            // With no subscribers the message is dropped without logging or stamping a route
            // label.
            if (MessageReceived != null)
            {
                // The provider's route label is stamped on each message before it goes to
                // subscribers.
                msgIncomming.SetIncomingRouteLabel(RouteLabel);
                m_nlog.Info("Incoming Message = {0}, {1}", msgIncomming, this);
                MessageReceived(this, msgIncomming);
            }
        }
        #endregion

        /// <summary>
        /// Get settings that are related to this specific Message Provider. For example
        /// if this is the socket instance, it might contain settings for the respective 
        /// namespace such port numbers for messages.
        /// </summary>
        /// <typeparam name="T">MessageProviderSettings object</typeparam>
        /// <returns>MessageProviderSettings oject</returns>
        public virtual T GetProviderSettings<T>()
            where T : MessageProviderSettings, new()
        {
            // Loaded once and kept; a later call with another T returns the first object, and the
            // cast gives null if the types do not match.
            if (m_msgProvSettings == null)
            {
                m_msgProvSettings = new T();
                m_msgProvSettings.LoadByNamespaceAndProviderID(Privitix.Directory.Settings.WelmeRelServerNamespace, ID);
            }
            return m_msgProvSettings as T;
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}", Name, GetType());
        }

        public override bool Equals(object obj)
        {
            bool bEqual = false;

            // Null is never equal.
            if (object.ReferenceEquals(obj, null) == true)
            {
            }
            else if (obj.GetType().Equals(typeof(int)) == true)
            {
                bEqual = (this.ID == (int)obj);
            }
            else
            {
                // Comparing a Type with an object instance is true only when obj is that Type
                // object itself.
                bEqual = this.GetType().Equals(obj);
                bEqual |= object.ReferenceEquals(obj, this);
            }

            return bEqual;
        }

        public override int GetHashCode()
        {
            // The hash is the base one even though Equals can match by ID.
            return base.GetHashCode();
        }

        /// <summary>
        /// Installing the type saves this provider's row.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            this.Update();
        }
    }
}
