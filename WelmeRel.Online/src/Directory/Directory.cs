/*
 * Defines the serializable view objects and bags that carry message-field dictionaries, scripts,
 * trip definitions, profiles, protocols, command steps and one-wire mappings. It also defines thin
 * business objects that pass calls through to DAO objects, which come from GateDAOFactory or are
 * constructed directly. Readers and writers keep their DAO in the base class's DaoBaseObject and
 * reach it through a typed property that casts it back, so each constructor must set that DAO
 * before any method runs. SystemUser and SystemDevice represent a built-in account and device
 * whose database IDs are resolved once under a lock and cached in static fields shared by all
 * instances. TrackReaderFactory picks between FatFreakReader and the plain readers from a boolean
 * setting looked up at user, application and site level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using System.Xml.Serialization;

using WelmeRel.Online.DAO;
using Privitix.DAO;

using System.Linq;
using Privitix.Directory;
using Privitix.Serialization;
using Privitix.Web;


namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// One row of a message field dictionary, serialized as "Entry" by both XmlSerializer and the
    /// Privitix serializer.
    /// </summary>
    [XmlType("Entry")]
    [Serialize( "Entry" )]
    [Serializable]
    public class MsgFieldDictEntryViewObject
    {
        [Serialize()]
        public string Input;
        [Serialize()]
        public string Type;
        [Serialize()]
        public string Output;
        [Serialize()]
        public string Multiplicator;
        [Serialize()]
        public double Constant;
        [Serialize()]
        public string Unit;
        /// <summary>
        /// XmlSerializer skips Enabled and SaveChangesOnly, so an entry read back from XML keeps
        /// the defaults of true and false.
        /// </summary>
        [XmlIgnore]
        public bool Enabled = true;
        [XmlIgnore]
        public bool SaveChangesOnly = false;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; it fills in the fields after
        /// constructing the object.
        /// </summary>
        public MsgFieldDictEntryViewObject()
        {

        }

        /// <summary>
        /// Copies the arguments into the fields one to one; the double parameter strConstant
        /// becomes Constant.
        /// </summary>
        public MsgFieldDictEntryViewObject( bool bEnabled, string strInput, string strType, string strOutput, string strMultiplicator, double strConstant, string strUnit, bool bSaveChangesOnly )
        {
            Enabled = bEnabled;
            Input = strInput;
            Type = strType;
            Output = strOutput;
            Multiplicator = strMultiplicator;
            Constant = strConstant;
            Unit = strUnit;
            SaveChangesOnly = bSaveChangesOnly;
        }

        /// <summary>
        /// Same as the full constructor, with Unit left null.
        /// </summary>
        public MsgFieldDictEntryViewObject( bool bEnabled, string strInput, string strType, string strOutput, string strMultiplicator, double strConstant, bool bSaveChangesOnly ) :
            this( bEnabled, strInput, strType, strOutput, strMultiplicator, strConstant, null, bSaveChangesOnly )
        {

        }
    }

    /// <summary>
    /// A scripted output of the dictionary, serialized as "Script"; Index is XmlIgnore'd, so it is
    /// set only through the constructor or the property and is not restored from XML.
    /// </summary>
    [XmlType( "Script" )]
    [Serialize( "Script" )]
    [Serializable]
    public class MsgFieldDictScriptViewObject
    {
        [Serialize()]
        public string Output;
        [Serialize()]
        public string Type;
        [Serialize()]
        public string Script;
        [Serialize()]
        public string Unit;

        [XmlIgnore]
        public int Index
        {
            set;
            get;
        }

        public MsgFieldDictScriptViewObject()
        {

        }

        public MsgFieldDictScriptViewObject( int iIndex, string strOutput, string strType, string strScript, string strUnit )
        {
            Index = iIndex;
            Output = strOutput;
            Type = strType;
            Script = strScript;
            Unit = strUnit;
        }
    }

    /// <summary>
    /// A trip definition output serialized as "TripDefinition"; ID is XmlIgnore'd, so XmlSerializer
    /// writes only Output, Type, ExtendedIdle and MinimumIdleTime.
    /// </summary>
    [XmlType( "TripDefinition" )]
    [Serialize( "TripDefinition" )]
    [Serializable]
    public class MsgFieldDictTripDefinitionViewObject
    {
        [Serialize()]
        public string Output;
        [XmlIgnore]
        public string ID;
        [Serialize()]
        public Privitix.Message.TripDefinitionType Type;
        [Serialize()]
        public bool ExtendedIdle;
        [Serialize()]
        public int MinimumIdleTime;

        public MsgFieldDictTripDefinitionViewObject()
        {

        }

        /// <summary>
        /// Builds a definition from the type and idle settings alone, leaving Output and ID null.
        /// </summary>
        public MsgFieldDictTripDefinitionViewObject( Privitix.Message.TripDefinitionType type, bool bExtendedIdle, int iMinIdleTime )
        {
            Output =                null;
            ID =                    null;
            Type =                  type;
            ExtendedIdle =          bExtendedIdle;
            MinimumIdleTime =       iMinIdleTime;
        }

        /// <summary>
        /// strOutputID must hold exactly two comma-separated parts: the ID, then a
        /// TripDefinitionType member name that becomes Type. For "17,X", where X names a member, ID
        /// becomes "17". "17" alone or "17,X,Y" splits into one or three parts and throws
        /// ArgumentException, and a null strOutputID fails at Split with NullReferenceException.
        /// </summary>
        public MsgFieldDictTripDefinitionViewObject( string strOutputName, string strOutputID, bool bExtendedIdle, int iMinIdleTime )
        {
            Output = strOutputName;
            ExtendedIdle = bExtendedIdle;
            MinimumIdleTime = iMinIdleTime;

            string[] arrIDs = strOutputID.Split( ',' );

            if ( arrIDs.Length == 2 )
            {
                ID = arrIDs[0];
                // Enum.Parse is case-sensitive here and throws ArgumentException when the second
                // part names no member; a numeric string is also accepted and cast to the enum.
                Type = (Privitix.Message.TripDefinitionType)Enum.Parse( typeof( Privitix.Message.TripDefinitionType ), arrIDs[1] );
            }
            else
            {
                throw new ArgumentException( "strOutputID has not value" );
            }
        }
    }

    /// <summary>
    /// The whole dictionary for one namespace; the constructor stores the entry and script arrays
    /// by reference, so later changes to the caller's arrays show through.
    /// </summary>
    [XmlType( "MessageFieldDictionary" )]
    [Serialize( "MessageFieldDictionary" )]
    [Serializable]
    public class MsgFieldDictViewObject
    {
        [Serialize()]
        public string Namespace;
        [Serialize()]
        public MsgFieldDictEntryViewObject[] Entries;
        [Serialize()]
        public MsgFieldDictScriptViewObject[] Scripts;

        public MsgFieldDictViewObject()
        {

        }

        public MsgFieldDictViewObject( string strNamespace, MsgFieldDictEntryViewObject[] arrMsgFieldDict, MsgFieldDictScriptViewObject[] arrMsgFieldDictScripts )
        {
            Namespace = strNamespace;
            Entries = arrMsgFieldDict;
            Scripts = arrMsgFieldDictScripts;
        }
    }

    /// <summary>
    /// Plain data for one mapping from a device, device definition and variable name to a one-wire
    /// ID.
    /// </summary>
    [Serialize]
    public class OneWireBag : ViewBag
    {
        /////////////////////////////////////////////////////////////////////////
        //
        //  Initialization
        //
        /////////////////////////////////////////////////////////////////////////

        public OneWireBag()
        {
        }


        [Serialize]
        public int DeviceID
        {
            get;
            set;
        }

        [Serialize]
        public int DeviceDefinitionID
        {
            get;
            set;
        }

        [Serialize]
        public string VariableName
        {
            get;
            set;
        }

        [Serialize]
        public string OneWireID
        {
            get;
            set;
        }

        /////////////////////////////////////////////////////////////////////////
        //
        //  Public Overridden Methods
        //
        /////////////////////////////////////////////////////////////////////////

        public override string ToString()
        {
            // Produces text such as "DeviceID 5 DeviceDefinitionID 2 VariableName T1 OneWireID
            // abc"; a null VariableName or OneWireID formats as empty text.
            return String.Format(  "DeviceID {0} DeviceDefinitionID {1} VariableName {2} OneWireID {3}", DeviceID, DeviceDefinitionID, VariableName, OneWireID );
        }  

    }

    /// <summary>
    /// Read side for one-wire mappings; the constructor places the factory's DAO into
    /// DaoBaseObject, and every query goes through m_DAO.
    /// </summary>
    public class OneWireReader : Privitix.DAO.BOReaderBase
    {
        /// <summary>
        /// The as cast yields null if DaoBaseObject holds another type, and the calls below would
        /// then throw NullReferenceException.
        /// </summary>
        private WelmeRel.Online.Directory.DAO.OneWireReaderDAOSQL m_DAO
        {
            get
            {
                return base.DaoBaseObject as WelmeRel.Online.Directory.DAO.OneWireReaderDAOSQL;
            }
        }

        /////////////////////////////////////////////////////////////////////////
        //
        //  Initialization
        //
        /////////////////////////////////////////////////////////////////////////

        public OneWireReader()
        {
            // The DAO must be in place before any query, since m_DAO reads it back from
            // DaoBaseObject.
            base.DaoBaseObject = GateDAOFactory.GetDAOFactory().GetOneWireReaderDAO();
        }
		
        /////////////////////////////////////////////////////////////////////////
        //
        //  Public Methods
        //
        /////////////////////////////////////////////////////////////////////////

        public IEnumerable<OneWireBag> GetDeviceOneWireMappings( int iDeviceID )
        {
            return m_DAO.GetDeviceOneWireMappings( iDeviceID );
        }

        public IEnumerable<OneWireBag> GetDeviceOneWireMappings( int iDeviceID, int iDeviceDefinitionID )
        {
            return m_DAO.GetDeviceAndDeviceDefinitionOneWireMappings( iDeviceID, iDeviceDefinitionID );
        }

    }

    /// <summary>
    /// Write side for one mapping; values flow from a OneWireBag or the write-only properties
    /// straight into the DAO, which holds all the state.
    /// </summary>
    public class OneWireWriter : Privitix.DAO.BOItem
    {
        private WelmeRel.Online.Directory.DAO.OneWireWriterDAOSQL m_DAO
        {
            get
            {
                return base.DaoBaseObject as WelmeRel.Online.Directory.DAO.OneWireWriterDAOSQL;
            }
        }

        /////////////////////////////////////////////////////////////////////////
        //
        //  Initialization
        //
        /////////////////////////////////////////////////////////////////////////

        public OneWireWriter()
        {
            // SetDaoObject stores the DAO that every property setter below writes to.
            SetDaoObject( GateDAOFactory.GetDAOFactory().GetOneWireWriterDAO() );
        }
        		
        /////////////////////////////////////////////////////////////////////////
        //
        //  Public Methods
        //
        /////////////////////////////////////////////////////////////////////////

        public void AddOneWireMapping( OneWireBag bag )
        {
            // Only assigns the four bag values to the DAO through the write-only properties below.
            DeviceID = bag.DeviceID;
            DeviceDefinitionID = bag.DeviceDefinitionID;
            VariableName = bag.VariableName;
            OneWireID = bag.OneWireID;
        }

        /// <summary>
        /// Internal, so only code in this assembly can have the DAO load a mapping by device,
        /// device definition and variable name.
        /// </summary>
        internal void LoadByDevIdDevDefIDVariableName( int iDeviceID, int iDeviceDefinitionID, string strVariableName )
        {
            m_DAO.LoadByDevIdDevDefIDVariableName( iDeviceID, iDeviceDefinitionID, strVariableName );
        }

        /// <summary>
        /// The four properties are write-only: they forward to the DAO and cannot be read back
        /// through this class.
        /// </summary>
        public int DeviceID
        {
            set
            {
                m_DAO.DeviceID = value;
            }
        }

        public int DeviceDefinitionID
        {
            set
            {
                m_DAO.DeviceDefinitionID = value;
            }
        }

        public string VariableName
        {
            set
            {
                m_DAO.VariableName = value;
            }
        }

        public string OneWireID
        {
            set
            {
                m_DAO.OneWireID = value;
            }
        }
       
    }

    /// <summary>
    /// Constructs its DAO directly rather than through GateDAOFactory and forwards RunMigration to
    /// it.
    /// </summary>
    public class PasswordMigration
    {
        WelmeRel.Online.Directory.DAO.PasswordMigrationDAO m_DAO = null;

        public PasswordMigration()
        {
            m_DAO = new WelmeRel.Online.Directory.DAO.PasswordMigrationDAO();
        }

        public void RunMigration()
        {
            m_DAO.RunMigration();
        }
    }


    /// <summary>
    /// Id carries no Serialize attribute, unlike the other fields, but as a public field without
    /// XmlIgnore it is still written by XmlSerializer.
    /// </summary>
    [XmlType( "Profile" )]
    [Serialize( "Profile" )]
    [Serializable]
    public class ProfileViewObject
    {
        public int Id;
        [Serialize()]
        public string Name;
        [Serialize()]
        public string Template;
        [Serialize()]
        public string Transport;

        public ProfileViewObject()
        {

        }

        public ProfileViewObject( int id, string name, string template, string transport )
        {
            Id = id;
            Name = name;
            Template = template;
            Transport = transport;
        }
    }


    /// <summary>
    /// Read-only wrapper around the supported command list; the sequence is kept by reference, and
    /// in default(ProtocolPropertiesBag) it is null.
    /// </summary>
    [Serialize( "protocolProperties" )]    
    public struct ProtocolPropertiesBag
    {
        private IEnumerable<string> m_EnSupportedCommands;
        
        public ProtocolPropertiesBag( IEnumerable<string> EnSupportedCommands )
        {
            m_EnSupportedCommands = EnSupportedCommands;
        }

        [Serialize]
        public IEnumerable<string> SupportedCommand
        {
            get 
            { 
                return m_EnSupportedCommands; 
            }
        }

    }

    /// <summary>
    /// Read-only protocol description; as a struct, default(ProtocolBag) has null ID, Name and
    /// Description, which IsEmpty reports as empty.
    /// </summary>
    [Serialize( "protocol" )]
    public struct ProtocolBag
    {
        private string m_strID;
        private string m_strName;
        private string m_strDescription;
        private ProtocolPropertiesBag m_ProtocolProperties;
        
        public ProtocolBag( string strID, string strName, string strDescription, ProtocolPropertiesBag protocolProperties )
        {
            m_strID = strID;
            m_strName = strName;
            m_strDescription = strDescription;
            m_ProtocolProperties = protocolProperties;
        }

        [Serialize( "id" )]
        public string ID
        {
            get
            {
                return m_strID;
            }
        }

        [Serialize]
        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        [Serialize]
        public string Description
        {
            get
            {
                return m_strDescription;
            }
        }

        [Serialize]
        public ProtocolPropertiesBag ProtocolProperties
        {
            get
            {
                return m_ProtocolProperties;
            }
        }

        /// <summary>
        /// Returns Name, which can be null for an empty bag.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// True when either Name or ID is null or empty; a protocol with a name but an empty ID
        /// still counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return ( (string.IsNullOrEmpty( Name ) || string.IsNullOrEmpty( ID )) );
            }
        }

    }

    /// <summary>
    /// Lists protocols through the DAO that the constructor takes from GateDAOFactory.
    /// </summary>
    public class ProtocolReader : Privitix.DAO.BOReaderBase
    {
        /////////////////////////////////////////////////////////////////////////
        //
        //  Initialization
        //
        /////////////////////////////////////////////////////////////////////////

        public ProtocolReader()
        {
            base.DaoBaseObject = GateDAOFactory.GetDAOFactory().GetProtocolReaderDAO();
        }

        /////////////////////////////////////////////////////////////////////////
        //
        //  Public Methods
        //
        /////////////////////////////////////////////////////////////////////////

        public IEnumerable<ProtocolBag> GetAll()
        {
            // DAO here is the protected property below, not the namespace; GetAll returns whatever
            // sequence it produces.
            return DAO.GetAll();
        }

        /////////////////////////////////////////////////////////////////////////
        //
        //  Properties
        //
        /////////////////////////////////////////////////////////////////////////

        protected WelmeRel.Online.Directory.DAO.ProtocolReaderDAOSQL DAO
        {
            get
            {
                return base.DaoBaseObject as WelmeRel.Online.Directory.DAO.ProtocolReaderDAOSQL;
            }
        }
    }

    /// <summary>
    /// Data for one settings profile; Id is written under the name "id".
    /// </summary>
    [Serialize("SettingsProfile")]
    public class SettingsProfileBag
    {
        [Serialize( "id" )]
        public int Id
        {
            get;
            set;
        }
        [Serialize]
        public string Name
        {
            get;
            set;
        }
        [Serialize]
        public string Template
        {
            get;
            set;
        }
        [Serialize]
        public string Transport
        {
            get;
            set;
        }
        [Serialize]
        public int DeviceDefinitionId
        {
            get;
            set;
        }
    }


    /// <summary>
    /// Settings profile business object; both constructors create a SettingsProfileWriterDAOSQL
    /// directly, and all properties read and write that DAO.
    /// </summary>
    public class SettingsProfileItem : Privitix.DAO.BOItem
    {
        public SettingsProfileItem()
        {
            SetDaoObject( new WelmeRel.Online.Directory.DAO.SettingsProfileWriterDAOSQL() );
        }

        /// <summary>
        /// Fills a new DAO from the bag through BagToWriterDAO; bag.Id is not copied, so the DAO
        /// carries only name, template, transport and device definition.
        /// </summary>
        public SettingsProfileItem( SettingsProfileBag bag )
        {
            SetDaoObject( BagToWriterDAO( bag ) );
        }

        /////////////////////////////////////////////////////////////////////////
        //
        //  Public Properties
        //
        /////////////////////////////////////////////////////////////////////////

        public WelmeRel.Online.Directory.DAO.SettingsProfileWriterDAOSQL DAO
        {
            get
            {
                return DaoBaseObject as WelmeRel.Online.Directory.DAO.SettingsProfileWriterDAOSQL;
            }
        }

        /// <summary>
        /// Name and DeviceDefinitionId are read-only here; they can be given only through the bag
        /// constructor.
        /// </summary>
        public string Name
        {
            get
            {
                return DAO.Name;
            }
        }

        public string Template
        {
            get
            {
                return DAO.Template;
            }
            set
            {
                DAO.Template = value;
            }
        }

        public string Transport
        {
            get
            {
                return DAO.Transport;
            }
            set
            {
                DAO.Transport = value;
            }
        }

        public int DeviceDefinitionId
        {
            get
            {
                return DAO.DeviceDefinitionId;
            }
        }

        /// <summary>
        /// Copies four bag values into a fresh DAO; a bag with default values yields null strings
        /// and DeviceDefinitionId 0.
        /// </summary>
        private static WelmeRel.Online.Directory.DAO.SettingsProfileWriterDAOSQL BagToWriterDAO( SettingsProfileBag bag )
        {
            WelmeRel.Online.Directory.DAO.SettingsProfileWriterDAOSQL daoSql = new WelmeRel.Online.Directory.DAO.SettingsProfileWriterDAOSQL();

            daoSql.Name = bag.Name;
            daoSql.Template = bag.Template;
            daoSql.Transport = bag.Transport;
            daoSql.DeviceDefinitionId = bag.DeviceDefinitionId;

            return daoSql;
        }

    }

    /// <summary>
    /// Read side for settings profiles; each query forwards to the DAO that the constructor creates
    /// directly.
    /// </summary>
    public class SettingsProfileReader : Privitix.DAO.BOReaderBase
    {
        public SettingsProfileReader()
        {
            base.DaoBaseObject = new WelmeRel.Online.Directory.DAO.SettingsProfileReaderDAOSQL();
        }

        public WelmeRel.Online.Directory.DAO.SettingsProfileReaderDAOSQL DAO
        {
            get
            {
                return DaoBaseObject as WelmeRel.Online.Directory.DAO.SettingsProfileReaderDAOSQL;
            }
        }

        public IEnumerable<SettingsProfileBag> GetAllForDeviceDefinition( int iDeviceDefinitionId )
        {
            return DAO.GetAllForDeviceDefinition( iDeviceDefinitionId );
        }

        public IEnumerable<int> GetAllIdsForDeviceDefinition( int iDeviceDefinitionId )
        {
            return DAO.GetAllIdsForDeviceDefinition( iDeviceDefinitionId );
        }

        public SettingsProfileBag GetById( int id )
        {
            return DAO.GetById( id );
        }
    }

    /// <summary>
    /// The built-in SYSTEM device owned by SystemUser. Its database ID lives in a static field
    /// shared by every instance, and its name, IMEI and owner are fixed by overrides whose setters
    /// discard assignments.
    /// </summary>
    public class SystemDevice : Device
    {
        /// <summary>
        /// Clears the cached ID so that the next constructor call looks up or creates the device
        /// record again.
        /// </summary>
        static internal void Reset() { m_iID = 0; }

        /// <summary>
        /// Per-instance cache for the owner, filled lazily by m_Owner.
        /// </summary>
        SystemUser m_sUser = null;

        /// <summary>
        /// The first constructor takes the lock and resolves the ID; later ones see a nonzero m_iID
        /// and skip all database work. The second check inside the lock stops a thread that waited
        /// on the lock from repeating a lookup that another thread just finished.
        /// </summary>
        public SystemDevice( Online.Net.Protocol proto )
            : base( proto, false )
        {
            if ( m_iID == 0 )
            {
                using ( Privitix.Threading.TimedLock tl = Privitix.Threading.TimedLock.Lock( typeof( SystemDevice ) ) )
                {
                    if ( m_iID == 0 )
                    {
                        // Constructing SystemUser also resolves the system user's ID if that has
                        // not happened yet, so the owner lookup below has an ID to search by.
                        SystemUser sUser = new SystemUser();

                        WelmeRel.Online.Directory.DeviceReader devReader = new WelmeRel.Online.Directory.DeviceReader();

                        // Takes the first device owned by the system user and ignores any further
                        // ones.
                        foreach ( DeviceBag bagDevice in devReader.GetByOwnerID( sUser.ID ) )
                        {
                            m_iID = bagDevice.ID;
                            break;
                        }

                        // If no device exists yet, one is created through a plain Device, because
                        // this class's own Update throws.
                        if ( m_iID == 0 )
                        {
                            Device dev = new Device();

                            dev.DeviceOwnerID = sUser.ID;
                            // The stored name is "SYSTEM", while the DeviceName override reports
                            // "SYSTEM Device".
                            dev.DeviceName = "SYSTEM";
                            // The StringID of the protocol passed to the first constructor becomes
                            // the stored protocol; later constructors with other protocols do not
                            // change it.
                            dev.ProtocolID = proto.StringID;
                            dev.Update();
                            m_iID = dev.ID;
                        }
                    }
                }
            }
        }

        #region Overridding
        /// <summary>
        /// Every instance reports the shared static ID rather than any value held by the base
        /// class.
        /// </summary>
        public override int ID
        {
            get { return m_iID; }
        }

        /// <summary>
        /// Setters in these overrides discard assignments, so code written for ordinary devices
        /// cannot alter the system device.
        /// </summary>
        public override string IMEI
        {
            get
            {
                return null;
            }
            set
            {
                // Ignore dev.IMEI
            }
        }

        public override string DeviceName
        {
            get
            {
                return "SYSTEM Device";
            }
            set
            {
                // ignore dev.DeviceName
            }
        }

        /// <summary>
        /// Creates the SystemUser on first access; since SystemUser keeps its ID statically, every
        /// instance reports the same owner ID.
        /// </summary>
        private SystemUser m_Owner
        {
            get
            {
                if ( m_sUser == null )
                    m_sUser = new SystemUser();

                return m_sUser;
            }
        }
        
        public override GateUser DeviceOwner
        {
            get
            {
                return m_Owner;
            }
            set
            {
                // ignore dev.User = ...
            }
        }

        public override int DeviceOwnerID
        {
            get
            {
                return m_Owner.ID;
            }
            set
            {
                // Ignore SystemDevice.OwnerID
            }
        }

        /// <summary>
        /// LoadByID and Update throw InvalidOperationException; the record is written only through
        /// the plain Device in the constructor.
        /// </summary>
        public override void LoadByID( int iID )
        {
            throw new InvalidOperationException( "Cannot load SystemDevice from database" );
        }

        public override void Update()
        {
            throw new InvalidOperationException( "Cannot save SystemDevice to database" );
        }


        #endregion Overridding

        #region Private_Area
        /// <summary>
        /// Zero marks an unresolved ID; this field is shared by all SystemDevice instances and is
        /// separate from SystemUser's own m_iID.
        /// </summary>
        static private int m_iID = 0;
        #endregion Private_Area
    }

    /// <summary>
    /// Built-in SYSTEM account. Its ID is resolved once and cached in a static field until Reset,
    /// while the overrides return fixed values, ignore writes and refuse database operations.
    /// </summary>
    public class SystemUser : GateUser
    {
        /// <summary>
        /// Clears the cached ID so that the next constructor reloads or recreates the account.
        /// </summary>
        static internal void Reset() { m_iID = 0; }

        /// <summary>
        /// Same double-checked pattern as SystemDevice: the lock is taken only while m_iID is zero,
        /// and the inner check keeps threads that waited from repeating the work.
        /// </summary>
        public SystemUser()
            : base( false )
        {
            if ( m_iID == 0 )
            {
                using ( Privitix.Threading.TimedLock tl = Privitix.Threading.TimedLock.Lock( typeof( SystemUser ) ))
                {
                    if ( m_iID == 0 )
                    {
                        // A plain GateUser does the loading and saving, because this class's load
                        // and Update overrides throw.
                        GateUser sUser = new GateUser();
                        try
                        {
                            sUser.LoadByUsernameAndPassword( Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD );
                        }
                        catch ( Privitix.Directory.DAO.UserNotFoundException  )
                        {
                            sUser.Username = Privitix.Directory.User.SYSTEM_USERNAME;
                            sUser.Password = Privitix.Directory.User.SYSTEM_PWD;
                            // The account is stored with IsActivated false.
                            sUser.IsActivated = false;
                            sUser.Description = "SYSTEM USER";
                            sUser.Update();
                        }

                        // Set after either path, so the ID comes from the loaded record or the
                        // newly saved one.
                        m_iID = sUser.ID;
                    }
                }
            }
        }
        #region overrridden_area
        public override int ID
        {
            get
            {
                return m_iID;
            }
        }

        public override string Username
        {
            get
            {
                return Privitix.Directory.User.SYSTEM_USERNAME;
            }
            set
            {
                // Ignore since it's a system used
            }
        }
        
        public override int OriginalApplicationID
        {
            get
            {
                return 0;
            }
            set
            {
                // Ignore
            }
        }

        /// <summary>
        /// Only the setter is overridden; assignments are discarded, and reads fall through to the
        /// base class getter.
        /// </summary>
        public override string Password
        {
            set
            {
                // Ignore
            }
        }

        /// <summary>
        /// A new Credentials object is built on every read from the fixed SYSTEM constants.
        /// </summary>
        public override Privitix.Directory.Credentials Credentials
        {
            get
            {
                return new Privitix.Directory.Credentials( Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD );
            }
        }

        public override string Name
        {
            get
            {
                return Privitix.Directory.User.SYSTEM_USERNAME;
            }
            set
            {
                // Ignore
            }
        }

        public override string Surname
        {
            get
            {
                return null;
            }
            set
            {
                // Ignore
            }
        }

        public override string Email
        {
            get
            {
                return null;
            }
            set
            {
                // Ignore
            }
        }

        public override Privitix.Nmea.RMC RMC
        {
            get
            {
                return null;
            }
            set
            {
                // Ignore
            }
        }

        public override Privitix.Geo.Position Position
        {
            get
            {
                return null;
            }
            set
            {
                // Ignore
            }
        }

        public override Privitix.Geo.Velocity Velocity
        {
            get
            {
                return null;
            }
            set
            {
                // Ignore
            }
        }

        public override DateTime UtcTimeStamp
        {
            get
            {
                return DateTime.MinValue;
            }
            set
            {
                // Ignore
            }
        }

        public override DateTime ServerUtcTimeStamp
        {
            get
            {
                return DateTime.MinValue;
            }
            set
            {
                // Ignore
            }
        }

        /// <summary>
        /// Returns the current UTC time on every read, so any check against it sees activity at the
        /// moment of the query.
        /// </summary>
        public override DateTime DeviceActivity
        {
            get
            {
                return DateTime.UtcNow;
            }
            set
            {
                // Ignore
            }
        }

        public override int Delay
        {
            get
            {
                return 0;
            }
            set
            {
                // Ignore
            }
        }

        /// <summary>
        /// Reports "tcp" as the last transport whatever is assigned.
        /// </summary>
        public override string LastTransport
        {
            get
            {
                return "tcp";
            }
            set
            {
                // ignore
            }
        }

        public override int UserTemplateID
        {
            get
            {
                return 0;
            }
            set
            {
                // ignore
            }
        }


        /// <summary>
        /// The four database operations throw InvalidOperationException; the account is persisted
        /// only through the plain GateUser in the constructor.
        /// </summary>
        public override void LoadByID( int iID )
        {
            throw new InvalidOperationException( "SYSTEM user cannot be loaded from database" );
        }

        public override void LoadByUsername( string strUsername )
        {
            throw new InvalidOperationException( "SYSTEM user cannot be loaded from database" );
        }

        public override void Update()
        {
            throw new InvalidOperationException( "SYSTEM user cannot be saved to database" );
        }

        public override void Remove()
        {
            throw new InvalidOperationException( "SYSTEM user cannot be saved to database" );
        }

        /// <summary>
        /// Both track recorder properties throw rather than return null, so callers must not ask
        /// the system user for tracks.
        /// </summary>
        public override Tracks.TrackRecorder LifeTrackRecorder
        {
            get 
            {
                throw new InvalidOperationException( "SYSTEM has no LifeTrackRecorder" );
            }
        }

        public override Tracks.TrackRecorderList TrackRecorderList
        {
            get 
            {
                throw new InvalidOperationException( "SYSTEM has no TrackRecorders" );
            }
        }

        #endregion overrridden_area

        #region Private_Area
        /// <summary>
        /// Zero means not resolved yet; this field is shared by every SystemUser instance.
        /// </summary>
        static private int m_iID = 0;

        #endregion Private_Area

    }

    /// <summary>
    /// One step of a template command, serialized as "Step"; transports are held as a single
    /// comma-joined string, and acknowledgement transports as an array.
    /// </summary>
    [XmlType( "Step" )]
    [Serialize( "Step" )]
    [Serializable]
    public class TemplateCommandStepViewObject
    {
        [Serialize()]
        public string Template;
        [Serialize()]
        public string Transport;
        [Serialize()]
        public string Description;
        [Serialize()]
        public string AckRegex;
        [Serialize()]
        public string[] AckTransport;
        [Serialize()]
        public int AckTimeout;
        [Serialize()]
        public WelmeRel.Online.Command.Template.AckTimeoutAction AckTimeoutAction;
        [Serialize()]
        public int AckTimeoutRetry;

        public TemplateCommandStepViewObject()
        {

        }

        public TemplateCommandStepViewObject( string strTemplate, string[] arrTransport, string strDescription, string strAckRegex, string[] arrAckTransport, int iAckTimeout, WelmeRel.Online.Command.Template.AckTimeoutAction ackTimeoutAction, int iAckTimeoutRetry )
        {
            Template = strTemplate;
            Description = strDescription;
            // Joins the transports with commas and no spaces: { "sms", "tcp" } gives "sms,tcp", an
            // empty array gives "", and a null array throws NullReferenceException at Length.
            StringBuilder sbTransports = new StringBuilder();
            for ( int i = 0; i < arrTransport.Length; ++i )
            {
                if ( i > 0 )
                {
                    sbTransports.Append(",");
                }
                sbTransports.Append( arrTransport[i] );
            }
            Transport = sbTransports.ToString();
            AckRegex = strAckRegex;
            AckTransport = arrAckTransport;
            AckTimeout = iAckTimeout;
            AckTimeoutAction = ackTimeoutAction;
            AckTimeoutRetry = iAckTimeoutRetry;
        }
    }

    /// <summary>
    /// Chooses the reader implementation for each request. It returns FatFreakReader, which serves
    /// track info, track data and gate messages alike, when TRACK_FILTER_FATFREAK_ENABLED resolves
    /// to true, and otherwise the plain reader for that kind.
    /// </summary>
    public class TrackReaderFactory
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// With no user or application given, only the site setting decides, falling back to true.
        /// </summary>
        static public Tracks.ITrackInfoReader GetTrackInfoReader()
        {
            Tracks.ITrackInfoReader reader = null;

            if ( m_UseFatFreakReader( null, null ) )
            {
                reader = new PostProcessing.FatFreakReader();
            }
            else
            {
                reader = new Tracks.TrackInfoReader();
            }

            return reader;
        }

        /// <summary>
        /// The application setting is checked first, then the site setting, then the default of
        /// true.
        /// </summary>
        static public Tracks.ITrackInfoReader GetTrackInfoReader( int iApplicationId )
        {
            Tracks.ITrackInfoReader reader = null;

            if ( m_UseFatFreakReader( null, iApplicationId ) )
            {
                reader = new PostProcessing.FatFreakReader();
            }
            else
            {
                reader = new Tracks.TrackInfoReader();
            }

            return reader;
        }

        static public Tracks.ITrackInfoReader GetTrackInfoReader( int iUserId, int iApplicationId )
        {
            Tracks.ITrackInfoReader reader = null;

            if ( m_UseFatFreakReader( iUserId, iApplicationId ) )
            {
                reader = new PostProcessing.FatFreakReader();
            }
            else
            {
                reader = new Tracks.TrackInfoReader();
            }

            return reader;
        }

        static public Tracks.ITrackDataReader GetTrackDataReader( int iUserId, int iApplicationId )
        {
            Tracks.ITrackDataReader reader = null;

            if ( m_UseFatFreakReader( iUserId, iApplicationId ) )
            {
                reader = new PostProcessing.FatFreakReader();
            }
            else
            {
                reader = new Tracks.TrackDataReader();
            }

            return reader;
        }

        /// <summary>
        /// The same setting decides between FatFreakReader and GateMessageReader.
        /// </summary>
        static public Online.Message.IGateMessageReader GetGateMessageReader( int iUserId, int iApplicationId )
        {
            Online.Message.IGateMessageReader reader = null;

            if ( m_UseFatFreakReader( iUserId, iApplicationId ) )
            {
                reader = new PostProcessing.FatFreakReader();
            }
            else
            {
                reader = new Online.Message.GateMessageReader();
            }

            return reader;
        }

        /// <summary>
        /// No setting is consulted; a GateEventReader is returned for every user and application.
        /// </summary>
        static public Online.Event.IGateEventReader GetGateEventReader( int iUserId, int iApplicationId )
        {
            return new Online.Event.GateEventReader();
        }

        /// <summary>
        /// Looks up TRACK_FILTER_FATFREAK_ENABLED from the most specific level down and stops at
        /// the first non-null value: user, then application, then site, then true. For a user with
        /// no value and an application set to false, the result is false, so the plain readers are
        /// chosen; with nothing stored anywhere, the result is true.
        /// </summary>
        static private bool m_UseFatFreakReader( int? iUserId, int? iApplicationId  )
        {
            object objAttribute = null;

            // The lookups run under a lock on the factory type, so concurrent calls read the
            // settings one at a time.
            using ( Privitix.Threading.TimedLock tl = Privitix.Threading.TimedLock.Lock( typeof( TrackReaderFactory ) ) )
            {
                if ( iUserId != null )
                {
                    objAttribute = SettingsManager.GetUserSettings( iUserId.Value ).GetValue( "TRACK_FILTER_FATFREAK_ENABLED" );
                }

                if ( objAttribute == null && iApplicationId != null )
                {
                    objAttribute = SettingsManager.GetApplicationSettings( iApplicationId.Value ).GetValue( "TRACK_FILTER_FATFREAK_ENABLED" );
                }

                // Default
                if ( objAttribute == null )
                {
                    objAttribute = SettingsManager.GetSiteSettings().GetValue( "TRACK_FILTER_FATFREAK_ENABLED" );
                }

                // Setting not present in DB
                if ( objAttribute == null )
                {
                    objAttribute = true;
                }
            }

            // The stored value must be a boxed bool; anything else makes this unboxing cast throw
            // InvalidCastException.
            return (bool)objAttribute;
        }

    }

}
