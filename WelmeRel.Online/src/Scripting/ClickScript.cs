using System;
using System.Collections.Generic;
using System.Reflection;
using Privitix;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.ObjectEvent;
using Privitix.ObjectEvent.DAO;
using Privitix.Reflection;
using Privitix.Localization;
using Privitix.Localization.DAO;
using Privitix.Templating;
using WelmeRel.Online.ApplicationConsole;
using NLog;

namespace WelmeRel.Online.Scripting
{
    [BaseType(Description = "Base for click scripts")]
    public abstract class ClickScript : BOItem, Privitix.Scripting.IAppScriptContainer, IApplicationAwareBOItem, ISubscriber, ITemplate, IScriptAppItem, ILoadable
    {
        private static readonly NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

        #region static fields

        /// <summary>
        /// Stores constructors of the concrete subclasses of ClickScript. Key is Kind property (a string, unique for each
        /// subclass), value is a Type that can be used to instantiate each subclass.
        /// </summary>
        private static Dictionary<string, Type> _dicKindType = null;

        /// <summary>
        /// Stores kinds of each known ClickScript concrete class. Key is BOType, a fully qualified class name. Value is
        /// a string containing kind of click script.
        /// </summary>
        private static Dictionary<string, string> _dicTypeNameKind = null;
        #endregion

        #region public static properties
        /// <summary>
        /// Returns all registered kinds of ClickScript
        /// </summary>
        public static IEnumerable<string> Kinds { get { return _dicKindType.Keys; } }
        #endregion

        #region static constructor
        /// <summary>
        /// Builds the two-way map between kind strings and concrete types. Any failure during
        /// reflection, including two types with the same Kind, which makes Add throw, drops every
        /// entry and registers only the six core kinds.
        /// </summary>
        static ClickScript()
        {
            _dicKindType = null;
            _dicTypeNameKind = null;
            _dicKindType = new Dictionary<string, Type>();
            _dicTypeNameKind = new Dictionary<string, string>();
            try
            {
                TypeCollection cdoct = new TypeCollection();
                cdoct.LoadByBaseType(typeof(ClickScript));

                foreach (LoadableType loadableType in cdoct)
                {
                    // Each subclass is instantiated here just to read its Kind, so every subclass
                    // needs a constructor that works without a database record.
                    ClickScript clickScript = (ClickScript)TypeManager.Load(loadableType);
                    _dicKindType.Add(clickScript.Kind, clickScript.GetType());
                    _dicTypeNameKind.Add(clickScript.GetType().FullName, clickScript.Kind);
                }
            }
            catch (Exception ex)
            {
                _nlog.ErrorException("Failed to initialize ClickScript types by reflection. Falling back to core ClickScript types only.", ex);
                _dicKindType.Clear();
                _dicTypeNameKind.Clear();

                _dicKindType.Add("Timer", typeof(TimerClickScript));
                _dicTypeNameKind.Add(typeof(TimerClickScript).FullName, "Timer");
                _dicKindType.Add("Geofence", typeof(GeofenceClickScript));
                _dicTypeNameKind.Add(typeof(GeofenceClickScript).FullName, "Geofence");
                _dicKindType.Add("Command", typeof(CommandClickScript));
                _dicTypeNameKind.Add(typeof(CommandClickScript).FullName, "Command");
                _dicKindType.Add("Notifier", typeof(NotifierClickScript));
                _dicTypeNameKind.Add(typeof(NotifierClickScript).FullName, "Notifier");
                _dicKindType.Add("User", typeof(EditUserClickScript));
                _dicTypeNameKind.Add(typeof(EditUserClickScript).FullName, "User");
                _dicKindType.Add("UserRightClickMenu", typeof(UserRightClickMenuClickScript));
                _dicTypeNameKind.Add(typeof(UserRightClickMenuClickScript).FullName, "UserRightClickMenu");
            }
        }
        #endregion

        #region public static methods

        /// <summary>
        /// Gets a new instance of a concretion of ClickScript as specified by strKind.
        /// </summary>
        /// <param name="strKind"></param>
        /// <returns></returns>
        public static ClickScript New(string strKind)
        {
            try
            {
                // An unknown kind is rethrown with a readable message. Other failures during
                // creation propagate as they are.
                return (ClickScript)BOBase.CreateObject(_dicKindType[strKind].FullName);
            }
            catch (KeyNotFoundException)
            {
                throw new KeyNotFoundException("Invalid ClickScript kind specified.");
            }
        }

        /// <summary>
        /// Gets an instance of a concretion of ClickScript as specified by the strBOType and whose id is as specified. This method was
        /// added to ensure the instance being generated is a ClickScript.
        /// </summary>
        /// <param name="iID">The id of the ClickScript to retrieve</param>
        /// <param name="iApplicationID">The application id of the ClickScript to retrieve. This value is required because there are
        /// two databases</param>
        /// <returns>A concretion of ClickScript</returns>
        public static ClickScript Create(int iID, int iApplicationID)
        {
            // Loads by ID first and then rejects the record if it belongs to another application.
            // This stops one application from reaching another's script by its ID.
            ClickScript clickScript = ((ClickScript)CreateBoItem("click_script", "click_id", iID));
            if (clickScript.ApplicationID == iApplicationID)
            {
                return clickScript;
            }

            throw new Exception("ClickScript does not belong to the specified application.");
        }

        /// <summary>
        /// Returns a string corresponding the the Kind of the ClickScript represented by the given fully-qualified class name
        /// </summary>
        /// <param name="strBOType"></param>
        /// <returns></returns>
        public static string GetKindByBOType(string strBOType)
        {
            try
            {
                return _dicTypeNameKind[strBOType];
            }
            catch (KeyNotFoundException)
            {
                throw new KeyNotFoundException(string.Format("{0} is not a ClickScript.", strBOType));
            }
        }
        #endregion

        #region abstract properties
        public abstract string Kind { get; }
        public abstract Type[] PublisherTypes { get; }
        public abstract string[] Operations { get; }
        #endregion

        #region abstract methods
        public abstract object GetTestPublisher(string strPublisher);
        #endregion

        #region virtual methods
        /// <summary>
        /// The default check requires a publisher that implements IApplicationAwarePublisher. Any
        /// other publisher gives a null reference here.
        /// </summary>
        public virtual void AuthorizeRun(Session session, object oPublisher, string strOperation, object arg)
        {
            IApplicationAwarePublisher appPublisher = oPublisher as IApplicationAwarePublisher;
            AssertApplicationID(session, appPublisher.ApplicationID);
        }

        public virtual object GetTestArgs(string[] arrArgs)
        {
            return null;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Returns or sets an array of IDs corresponding to the publishers that are linked to this ClickScript, or throws
        /// InvalidOperationException if this ClickScript type should never have publishers.
        /// Sets the array of subscriber IDs. Throws InvalidOperationException if this click script type does not specify publishers.
        /// </summary>
        public virtual int[] PublisherIDs
        {
            get
            {
                // Loads once from the object-event tables, and only for saved scripts that use
                // publishers. Before that, and for new scripts, the field's initial value of a
                // single 0 is returned.
                if (ShouldSpecifyPublishers && !_bPublisherIDsLoadedOrSet && this.ID > 0)
                {
                    _arrPublisherIDs = new List<SubscriberBag>(GetPublishers())
                                            .ConvertAll<int>(delegate(SubscriberBag x) { return x.ID; })
                                            .ToArray();
                }
                return _arrPublisherIDs;
            }
            set
            {
                // The value is ignored for kinds that do not specify publishers.
                if (ShouldSpecifyPublishers)
                {
                    _bPublisherIDsLoadedOrSet = true;
                    _arrPublisherIDs = value;
                }
            }
        }

        /// <summary>
        /// Checks if this ClickScript supports a given operation
        /// </summary>
        /// <param name="strOperation">The operation to check for</param>
        /// <returns>True if the ClickScript supports it, false otherwise</returns>
        public bool HasOperation(string strOperation)
        {
            List<string> listOperations = new List<string>(this.Operations);

            // A kind with no operations is treated as accepting every operation.
            return (listOperations.Count == 0 || listOperations.Contains(strOperation));
        }

        /// <summary>
        /// Indicates that this ClickScript should specify a set of publishers.
        /// </summary>
        public virtual bool ShouldSpecifyPublishers
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region protected properties
        protected WelmeRel.Online.Scripting.DAO.ClickScriptDAOSQL m_DAO { get { return (WelmeRel.Online.Scripting.DAO.ClickScriptDAOSQL)DaoBaseObject; } }
        #endregion

        #region fields
        /// <summary>
        /// Array of Subscriber IDs. Its only used in-memory -- stored temporarily to save database IO. It is identical
        /// to the state of the database.
        /// </summary>
        int[] _arrPublisherIDs = new int[1];

        /// <summary>
        /// Used to avoid querying for subscriber IDs each time PublisherIDs is accessed. 
        /// </summary>
        bool _bPublisherIDsLoadedOrSet = false;

        /// <summary>
        /// Indicates that the ClickScript is being removed
        /// </summary>
        bool _bRemoving = false;

        /// <summary>
        /// ScriptApp associated with this ClickScript
        /// </summary>
        ScriptApp _app = null;

        private Guid _guid = Guid.Empty;
        #endregion

        /// <summary>
        /// Constructs a ClickScript
        /// </summary>
        protected ClickScript()
        {
            SetDaoObject(new WelmeRel.Online.Scripting.DAO.ClickScriptDAOSQL());
        }

        /// <summary>
        /// Loads a ClickScript
        /// </summary>
        /// <param name="iID">The id of the ClickScript to be loaded</param>
        /// <param name="iApplicationID">The applicationID of the ClickScript to be loaded</param>
        public void Load(int iID, int iApplicationID)
        {
            m_DAO.Load(iID, iApplicationID, GetType().FullName);
        }

        #region ITemplate Members
        public KeyValuePair<Privitix.Scripting.ScriptType, int> ScriptEditorContextKey
        {
            get
            {
                return new KeyValuePair<Privitix.Scripting.ScriptType, int>(Privitix.Scripting.ScriptType.Click, ID);
            }
        }

        public string Script
        {
            get { return m_DAO.Script; }
            set { m_DAO.Script = value; }
        }

        public Type OutputType { get { return typeof(void); } }

        public string FriendlyName
        {
            get { return Name + "(ID=" + ID + ")"; }
        }
        #endregion

        /// <summary>
        /// The Name of this ClickScript
        /// </summary>
        public string Name
        {
            get { return m_DAO.Name; }
            set { m_DAO.Name = value; }
        }

        #region IApplicationAwareBOItem Members

        /// <summary>
        /// The application ID associated with this ClickScript
        /// </summary>
        public int ApplicationID
        {
            get { return m_DAO.ApplicationID; }
            set { m_DAO.ApplicationID = value; }
        }
        #endregion

        /// <summary>
        /// Returns the application ID of this ClickScript
        /// </summary>
        /// <returns></returns>
        public int GetApplicationID()
        {
            return ApplicationID;
        }

        /// <summary>
        /// Indicates whether this ClickScript is enabled or not
        /// </summary>
        public bool Disabled { get { return m_DAO.Disabled; } set { m_DAO.Disabled = value; } }

        /// <summary>
        /// The user ID to run the ClickScript as
        /// </summary>
        protected int RunAsUserID
        {
            get
            {
                // Loads the owning ScriptApp on first use and caches it. EvaluateScript reads this
                // property before it uses _app.Name, and that order is what makes _app non-null
                // there.
                if (_app == null)
                {
                    _app = new ScriptApp();
                    _app.LoadByID(ScriptAppID);
                }

                return _app.RunAsUserID;
            }
        }

        /// <summary>
        /// The script app this click scrip is a member of
        /// </summary>
        public int ScriptAppID
        {
            get { return m_DAO.ScriptAppID; }
            set { m_DAO.ScriptAppID = value; }
        }

        /// <summary>
        /// The test state value to be used for testing this script
        /// </summary>
        public string TestState { get; set; }

        /// <summary>
        /// Removes this ClickScript
        /// </summary>
        public override void Remove()
        {
            // Sets the flag before anything else, so an Update triggered during removal does not
            // subscribe again. The new GUID is tied to this removal.
            _bRemoving = true;
            _guid = Guid.NewGuid();
            ObjectEventManager oem = new ObjectEventManager();

            // Because we can't serialize the BagSubsriber, we must convert this ClickScript
            // to a ClickScriptBag before calling the signal method. Also, we must unsubscribe
            // this ClickScript before it is removed from the database as a base remove of
            // a clickscript is not the same as the remove in the Update method.
            ClickScriptBag clickScriptBag = _toClickScriptBag();
            // Listeners are signalled and subscriptions dropped while the database record still
            // exists. The bag is used because the live object cannot be serialized.
            oem.Signal(clickScriptBag, "Remove", ID);
            oem.UnsubscribeAll(clickScriptBag);
            base.Remove();
        }

        /// <summary>
        /// Updates this ClickScript
        /// </summary>
        public override void Update()
        {
            // Captured before base.Update(), which may assign an ID and clear IsNew.
            bool bNew = IsNew;
            using (AutoTransaction autoTransaction = new AutoTransaction())
            {
                base.Update();                

                // No Update signal is raised during template import.
                if (!Importing)
                {
                    ObjectEventManager oem = new ObjectEventManager();
                    oem.Signal(_toClickScriptBag(), "Update", new object[] { _guid, bNew});
                }

                // All subscriptions are dropped and then rebuilt inside the same transaction, so a
                // failure rolls the whole set back. Disabled or removed scripts end up with no
                // subscriptions.
                ObjectEventManager oemSub = new ObjectEventManager();
                oemSub.UnsubscribeAll(this);                

                if (!m_DAO.IsBaseRemoved && !Disabled && !_bRemoving)
                {
                    foreach (System.Type type in this.PublisherTypes)
                    {
                        // The publisher type is resolved again through the assembly loader, so the
                        // subscription records that loader's type.
                        Assembly assembly = AssemblyLoader.GetAssemblyLoader().Load(type.Assembly.FullName);
                        Type tryType = assembly.GetType(type.FullName);

                        foreach (string operation in this.Operations)
                        {
                            foreach (int publisherID in this.PublisherIDs)
                            {
                                oemSub.Subscribe(publisherID, tryType, this.ID, GetType(), operation, this.ApplicationID);
                            }
                        }
                    }
                }

                autoTransaction.Commit();
            }

            // Cleared after commit so that the removal GUID set in Remove is sent with only one
            // Update signal.
            _guid = Guid.Empty;
        }

        /// <summary>
        /// Handles the OnEvent obtained from subscribing to publishers out of this ClickScript
        /// </summary>
        /// <param name="iSubscriberID">The database ID of the ClickScript that created the subscriptions</param>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="strOperation">Operation of the object that sent the event</param>
        /// <param name="arg">The arguments of the object that sent the event</param>
        public virtual void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
        {
            // Loading is scoped to the publisher's application. A non-aware publisher gives a null
            // reference here.
            IApplicationAwarePublisher publisher = sender as IApplicationAwarePublisher;
            try
            {
                Load(iSubscriberID, publisher.ApplicationID);
                EvaluateScript(sender, strOperation, arg);
            }
            catch (NotFoundException)
            {
                // It is possible for the click script to not be found isince this method is called from the 
                // NMEAService which will not do massive objectevent record cleanup when click scripts or tags 
                // are deleted, just the ones that are related to the root objects
            }
        }

        /// <summary>
        /// Evaluates the ClickScript
        /// </summary>
        /// <param name="oPub">The object that sent the event</param>
        /// <param name="strOperation">Operation of the object that sent the event</param>
        /// <param name="arg">The arguments of the object that sent the event</param>
        public virtual void EvaluateScript(object oPub, string strOperation, object arg)
        {
            // With a run-as user, the privilege check and the run happen under that user in the
            // script's own application. Otherwise they use the current session and its
            // application.
            if (this.RunAsUserID > 0)
            {
                GateUser user = new GateUser();
                user.LoadByID(RunAsUserID);
                using (AuthenticationManager.SwitchUser(user, this.ApplicationID))
                {
                    using (ScriptRoundTrip round = new ScriptRoundTrip(this.GetType().Name, this.Name, _app.Name, this.ApplicationID))
                    {
                        try
                        {
                            // A failed privilege check is recorded on the round trip before it is
                            // rethrown, so the denial appears in the script log.
                            Session.CurrentSession.AssertApplicationPrivilege("_UseClickScript", this.ID);
                        }
                        catch (Exception ex)
                        {
                            round.AddMessage(ex.Message, "Error");
                            throw;
                        }
                        m_doEvaluate(oPub, strOperation, arg);
                    }
                }
            }
            else
            {
                using (ScriptRoundTrip round = new ScriptRoundTrip(this.GetType().Name, this.Name, _app.Name, Session.CurrentSession.ApplicationID))
                {
                    try
                    {
                        Session.CurrentSession.AssertApplicationPrivilege("_UseClickScript", this.ID);
                    }
                    catch (Exception ex)
                    {
                        round.AddMessage(ex.Message, "Error");
                        throw;
                    }
                    m_doEvaluate(oPub, strOperation, arg);
                }
            }
        }

        /// <summary>
        /// Each run sends its output to both the file log and the application console. Errors are
        /// written to both and then rethrown to the caller.
        /// </summary>
        void m_doEvaluate(object oPub, string strOperation, object arg)
        {
            ClickScriptEvaluator evaluator = new ClickScriptEvaluator();
            FileScriptLogger filelogger = new FileScriptLogger(Name);
            WelmeRel.Online.Scripting.ScriptLogger.ApplicationConsoleLogger acLogger = new WelmeRel.Online.Scripting.ScriptLogger.ApplicationConsoleLogger();
            evaluator.SetScriptLogger(new IScriptLogger[] { filelogger, acLogger });
            try
            {
                evaluator.Run(this, oPub, strOperation, arg);
            }
            catch (Exception ex)
            {
                filelogger.Error(ex);
                acLogger.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Gets a (serializable) ClickScriptBag corresponding to this ClickScript
        /// </summary>
        /// <returns>Serializable ClickScript object</returns>
        public virtual ClickScriptBag ToBag()
        {
            return _toClickScriptBag();
        }

        /// <summary>
        /// Gets an object of type ClickScriptBag that represents this ClickScript.
        /// </summary>
        /// <returns></returns>
        private ClickScriptBag _toClickScriptBag()
        {
            // Reading PublisherIDs here may query the database the first time.
            return new ClickScriptBag(
                this.ID,
                BOType,
                this.ApplicationID,
                this.Name,
                this.Script,
                this.Disabled,
                this.ScriptAppID,
                this.PublisherIDs,
                new ScriptEditorContextManager().Load(this));
        }
        
        /// <summary>
        /// Gets an iterator of SubscriberBag representing the publishers associated with this click script
        /// </summary>
        /// <returns>Iterator of SubscriberBag</returns>
        protected IEnumerable<SubscriberBag> GetPublishers()
        {
            ObjectEventReaderDAO reader = new ObjectEventReaderDAO();

            foreach (string operation in this.Operations)
            {
                foreach (SubscriberBag bag in reader.GetPublishers(this, operation))
                {
                    yield return bag;
                }
            }

        }

        /// <summary>
        /// Throws if the given application ID is not set or does not match the application of the session
        /// </summary>
        /// <param name="session">The session to check against</param>
        /// <param name="iApplicationID">The application ID to check</param>
        protected void AssertApplicationID(Session session, int iApplicationID)
        {
            // Zero is rejected as well as a mismatch, so items without an application never pass.
            if (iApplicationID == 0 || iApplicationID != session.ApplicationID)
            {
                throw new Privitix.Directory.Security.AuthorizationException("Item does not belong to the application (" + iApplicationID + ")", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
            }
        }

        /// <summary>
        /// Asserts that the given user is allowed access to an item based on the current session trying to access the item.
        /// </summary>
        /// <param name="session">The session trying to access the underlying item(s)</param>
        /// <param name="iUserID">The id of the user that owns the item(s) being accessed.</param>
        protected void AssertUserAccess(Session session, int iUserID)
        {
            session.AssertUserLevelAccess(iUserID);
            // Passing user-level access is not enough. The user must also be a member of the
            // session's application.
            if (!session.Application.IsInApplication(iUserID))
            {
                throw new Privitix.Directory.Security.AuthorizationException("User does not belong to this application", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
            }
        }
        #region ITemplate Members

        public virtual void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", this.Name);
            writer.WriteValue("Disabled", this.Disabled);
            writer.WriteValue("Script", this.Script);
        }

        /// <summary>
        /// The application is always taken from the import context, never from the XML. Publishers
        /// are restored by subclasses.
        /// </summary>
        public virtual void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            ApplicationID = context.ParentObjectID;
            Name = node.ReadValue<String>("Name");
            Disabled = node.ReadValue<bool>("Disabled");
            Script = node.ReadValue<String>("Script");
        }
        #endregion

        protected override string ParentObjectType
        {
            get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
        }

        protected override int ParentObjectID
        {
            get { return ApplicationID; }
        }

        #region ILoadable Members

        public List<Type> Dependencies
        {
            get { return null; }
        }

        public void Install(LoadableType loadableType)
        {
        }

        public void Load(LoadableType loadableType)
        {
        }

        public void Upgrade(LoadableType loadableType)
        {
        }
        #endregion

        #region nested classes, delegates

        /// <summary>Signature of all methods which instantiate a single ClickScript base on a database record.</summary>
        protected delegate ClickScript CreateHandler();

        public interface IDirectlyRunnable
        {
            object GetPublisherByID(int iPublisherID);
        }
        #endregion
    }

    [Loadable(Description = "Initializes ClickScript type at NMEA Service application start")]
    public class ClickScriptInitializationProcedure : ServiceInitializationProcedure
    {
        /// <summary>
        /// Creating any instance forces the ClickScript static constructor to run at service start
        /// instead of on first use.
        /// </summary>
        public override void Initialize()
        {
            // Make the static initializations run
            TimerClickScript timerClickScript = new TimerClickScript();
        }
    }
}
