using Privitix.IocSetup;
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using WelmeRel.Online.DAO;
using Privitix;
using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Online.Directory.DAO;
using System.Diagnostics.CodeAnalysis;
using WelmeRel.Online.Net;
using Privitix.Serialization;
using Privitix.Reflection;
using System.Collections;
using Privitix.Collections;
using Jayrock;
using Jayrock.Json;
using Privitix.Configuration;
using Privitix.Functional.Linq;
using Privitix.Functional;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Template;

namespace WelmeRel.Online.Directory
{
    [Serialize]
    [BaseType(Description = "Defines a device model and it's capabilities")]
    public abstract class DeviceDefinition : TypeInstance
    {
        /// <summary>
        /// The DAO object must be set here because Install and Upgrade read and write properties
        /// through DAO before anything else runs.
        /// </summary>
        public DeviceDefinition()
        {
            // Call set SetDaoObject here before we use properties in Install or Upgrade
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetDeviceDefinitionDAO());            
        }
        public virtual void Load()
        {
            // Loads the record whose BO type equals this class's full type name.
            DAO.LoadByBO(GetType().FullName);
        }
        /// <summary>
        /// Installs a DeviceDefinition
        /// </summary>
        /// <param name="typeInfo"></param>
        public override void Install(LoadableType typeInfo)
        {            
            // A plain install always marks the definition as upgradable.
            Install(typeInfo, true);
        }
        public void Install(LoadableType typeInfo, bool bUpgradable)
        {
            base.Install(typeInfo);
            // Checked before setup so that the GUID step at the end can tell a first install from
            // a reinstall.
            bool bExists = DAO.Exists(Name);
            if (bExists)
            {
                // Any failure while migrating an old record is logged and install continues with
                // setup.
                try
                {
                    // Check if old version, update to new version attributes. Cannot load with BO subtype since it may have changed
                    DeviceDefinitionDAOSQL dao = WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetDeviceDefinitionDAO();
                    // A separate DAO is used because loading through this instance's DAO depends
                    // on the BO subtype, which may have changed since the record was written.
                    dao.LoadByName(Name);
                    // A TypeID of 0 marks a record written by an older type. It is rewritten to
                    // point at this BO type and the current loadable type.
                    if (dao.TypeID == 0) // old type
                    {
                        // Reloads into this instance's DAO so the update below starts from the
                        // stored values, not from whatever was set earlier.
                        DAO.LoadByName(Name); // Make sure we have up to date values
                        DAO.BOType = GetType().FullName;
                        DAO.TypeID = typeInfo.ID; // Update to new type
                        Update();
                    }
                }
                catch (Exception e)
                {
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                }
            }
            // The record is created or refreshed here. ID is valid after this call, which the
            // password step relies on.
            m_SetupDeviceDefinition(Name, Description, bUpgradable);
            // Update device passwords                        
            m_UpdateDevicePasswords(ID);
            // The GUID is only written if the record has none yet. A fresh install gets the
            // predefined DefaultGuid. An existing record without a GUID gets a new random one, so
            // it cannot collide with the default.
            m_SetGUID(bExists ? Guid.NewGuid() : DefaultGuid);            
        }
        public override void Upgrade(LoadableType typeInfo)
        {
            // Every stored instance of this type is upgraded, not only the one this object
            // represents.
            DeviceDefinitionReader reader = new DeviceDefinitionReader();
            int iUpgradedCt = 0;
            foreach (DeviceDefinition dd in reader.LoadByType(typeInfo.TypeName))
            {
                // The first processed device definition needs to retain the DefaultGuid
                m_UpgradeInstance(dd.ID, iUpgradedCt == 0);
                // Counts processed instances. The value is used both to detect the first instance
                // and for the log line.
                iUpgradedCt++;
            }
            m_nlog.Info("DeviceDefinition = {0} upgraded. {1} instances were affected.", this, iUpgradedCt);
        }
        private void m_UpgradeInstance(int iDeviceDefinitionID, bool bIsFirstDeviceDefinition)
        {
            // Reuses this object as a cursor. Each call reloads the DAO with another instance's
            // record.
            DAO.LoadByID(iDeviceDefinitionID);
            // Instances marked not upgradable keep their name, fields, mapper and profiles. They
            // can still receive a GUID below.
            if (Upgradable)
            {
                // Stored display values are passed back in so that an upgrade keeps user-edited
                // names and descriptions.
                m_SetupDeviceDefinition(DisplayName, DisplayDescription, Upgradable);
                // Update device passwords                                
                m_UpdateDevicePasswords(iDeviceDefinitionID);
            }
            // Only the first instance may take DefaultGuid. Later ones get random GUIDs, so
            // DefaultGuid stays unique. Instances that already have a GUID are left unchanged.
            m_SetGUID(bIsFirstDeviceDefinition ? DefaultGuid : Guid.NewGuid());            
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// This property is one of two ways to define the device name. If not present the type name decides the name.
        /// Displayed in reports, gate etc. e.g: 'Saab', 'ITS-CTU', 'MTData 32E'
        /// </summary>
        [Serialize]
        public string DisplayName
        {
            get
            {
                return DAO.DeviceName;
            }
            set
            {
                DAO.DeviceName = value;
            }
        }
        /// <summary>
        /// This property is one of two ways to define the device description. If not present the display name decides the description.
        /// </summary>
        [Serialize]
        public string DisplayDescription
        {
            get
            {
                return DAO.Description;
            }
            set
            {
                DAO.Description = value;
            }
        }
        /// <summary>
        /// If supports static ip, this method should be overridden and return true.
        /// </summary>
        [Serialize]
        public virtual bool SupportsStaticIP
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// If device supports dynamic message mapping, this method should be overridden and return true.
        /// </summary>
        [Serialize]
        public virtual bool SupportDeviceMapper
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// If supports password, this method should be overridden and return true.
        /// </summary>
        [Serialize]
        public virtual bool SupportsDevicePassword
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// If a device supports the pairing service, this property must be overriden to return true.
        /// </summary>
        [Serialize]
        public virtual bool SupportsPairingService
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// If a device supports settings profiles, this property must be overriden to return true.
        /// </summary>
        [Serialize]
        public virtual bool SupportsSettingsProfiles
        {
            get
            {
                return false;
            }
        }
        [Serialize]
        public virtual string DefaultDevicePassword
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// A list of items that has to be specified by a user before the
        /// online directory can connect the device. By default a device
        /// requires a name, IMEI and MSISDN.
        /// </summary>
        [Serialize]
        public virtual IEnumerable<string> RequireGuiInput
        {
            get
            {
                return new string[]
				{
					"NAME",
					"IMEI",
					"MSISDN",
				};
            }
        }
		public virtual bool IsSlave
		{
			get
			{
				return false;
			}
		}
        /// <summary>
        /// Get the template for mapping device messages to Gate messages.
        /// </summary>
        /// <returns></returns>
        #region Suppress FxCop-warnings

        [SuppressMessage("Microsoft.Naming", "CA1720")]
        #endregion
        public virtual DeviceDefinitionMapperTemplate DeviceMessageMapperTemplate
        {
            get
            {
                // Loaded lazily on first read and cached. An ID of 0 means no template, and the
                // getter returns null.
                if ((m_MessageMapperTemplate == null) && (DAO.DeviceMessageMapperTemplateID != 0))
                {
                    m_MessageMapperTemplate = new DeviceDefinitionMapperTemplate();
                    m_MessageMapperTemplate.LoadByID(DAO.DeviceMessageMapperTemplateID);
                }
                return m_MessageMapperTemplate;
            }
        }
        /// <summary>
        /// Get or set the device mapping template. Define the mapping of a device protocol.
        /// </summary>
        public virtual int DeviceMessageMapperTemplateID
        {
            get
            {
                return DAO.DeviceMessageMapperTemplateID;
            }
            set
            {
                // The cached template is dropped only when the ID actually changes, so setting the
                // same ID keeps the loaded object.
                if (DAO.DeviceMessageMapperTemplateID != value)
                {
                    m_MessageMapperTemplate = null;
                }
                DAO.DeviceMessageMapperTemplateID = value;
            }
        }
        /// <summary>
        /// If device supports one-wire variables they must be defined here.
        /// </summary>
        [Serialize]
        public virtual IEnumerable<string> SupportedOneWireVariables
        {
            get
            {
				return Privitix.Collections.Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Overrides may return null or a List of DeviceFieldProperty. Setup rejects any other
        /// collection type, because the list is passed on to the overload below to be appended to.
        /// </summary>
        protected virtual IEnumerable<DeviceFieldProperty> InstallMessageFields(MessageNamespace deviceNamespace)
        {
            return null;
        }

		/// <summary>
		/// Second extension point. It receives the same list the first overload returned, or an
		/// empty one, and adds fields to it in place.
		/// </summary>
		protected virtual void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{			
		}

        /// <summary>
        /// ProtocolID must match GateCmd.Namespace
        /// </summary>
        protected virtual string ProtocolID
        {
            get
            {
                return NamespaceName;
            }
        }
        /// <summary>
        /// Override to specify a track filter settings for your device.
        /// </summary>
        protected virtual Guid DefaultTrackFilterSettingsGuid
        {
            get
            {
                return Guid.Empty;
            }
        }
        /// <summary>
        /// Generic fields every device gets in its own namespace. They are added after the
        /// device-specific fields.
        /// </summary>
        protected virtual IEnumerable<DeviceFieldProperty> InstallDefaultMessageFields(MessageNamespace deviceNamespace)
        {
            List<DeviceFieldProperty> listDefaultFields = new List<DeviceFieldProperty>();

            MessageField fldSpeed = new MessageField("Speed", "Ground Speed", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listDefaultFields.Add(new DeviceFieldProperty(fldSpeed, true));

            return listDefaultFields;
        }
        /// <summary>
        /// Maps a generic field to the field of the same name in the default namespace. It returns
        /// null for any field it does not know, and the caller then falls back to
        /// InstallDefaultMapperEntryFor.
        /// </summary>
        protected virtual MessageFieldDictionaryEntry? InstallDefaultMapperEntryForDefaultMessageField(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;
            MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader fieldReader = MessageFieldReader.GetReader();
            switch (inField.Name)
            {
                case "Speed":
                    // Value is read without a check, so the default namespace must already contain
                    // a "Speed" field.
                    entry = defaultMapper.NewFieldEntry(inField, fieldReader.FindMessageField("Speed", defaultNamespace).Value, true);
                    break;
            }
            return entry;
        }
		private void m_SetGUID(Guid guid)
		{			
			// A GUID that has been assigned is never overwritten here. That makes repeated
			// installs and upgrades idempotent for the GUID.
			if (DAO.Guid == default(Guid))
			{
				// This device has not yet got a unique id. Assign it the supplied id.
				DAO.Guid = guid;
				Update();
			}			
		}        
        /// <summary>
        /// Creates the namespace and creates the fields, tries to find the message field by name to speed up lookup and also to make the installation of fields easier
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strDescription"></param>
        /// <param name="bUpgradable"></param>
        private void m_SetupDeviceDefinition(string strName, string strDescription, bool bUpgradable)
        {
            // These values are written on every setup, so an upgrade overwrites the stored name,
            // description and upgradable flag with the values passed in.
            DAO.DeviceName = strName;
            DAO.Description = strDescription;
            DAO.Upgradable = bUpgradable;

            // A track filter chosen by the user (non-empty) is kept. Only an unset one takes the
            // type's default.
            if (DAO.TrackFilterSettingsGuid == Guid.Empty)
            {
                DAO.TrackFilterSettingsGuid = this.DefaultTrackFilterSettingsGuid;
            }
            // Create namespace
            MessageNamespace ns = new MessageNamespace();
            try
            {
                // The namespace is shared by name. It is created with this definition's ProtocolID
                // only when it does not exist yet, and an existing namespace keeps its protocol
                // ID.
                ns.LoadByName(NamespaceName);
            }
            catch (NotFoundException)
            {
                ns.Name = NamespaceName;
                ns.ProtocolID = ProtocolID;
                ns.Update();
            }
            DAO.NamespaceId = ns.ID;
            // Persisted before profiles and fields are handled, because both use ID and
            // NamespaceId.
            Update();
            if (SupportsSettingsProfiles)
            {
                var profiles = SupplyDefaultSettingsProfiles();
                if (profiles != null)
                {
                    var supplyDefaultSettingsProfiles = profiles.ToList();

                    if (supplyDefaultSettingsProfiles.Any())
                    {
                        // Existing profiles for this definition whose names match a supplied
                        // default are removed, then the defaults are inserted again. Profiles with
                        // other names, for example ones a user created, are kept.
                        var allIds = new SettingsProfileReader().GetAllIdsForDeviceDefinition(ID).ToList();

                        if (allIds.ToList().Any())
                        {
                            foreach (int id in allIds)
                            {
                                SettingsProfileItem item = new SettingsProfileItem();
                                item.LoadByID(id);

                                if (supplyDefaultSettingsProfiles.Any(x => x.Name == item.Name))
                                {
                                    item.Remove();
                                    item.Update();
                                }
                            }
                        }

                        foreach (ProfileViewObject profile in supplyDefaultSettingsProfiles)
                        {
                            // A supplied profile missing a name, template or transport is skipped
                            // and not stored.
                            if (string.IsNullOrEmpty(profile.Name) || string.IsNullOrEmpty(profile.Template) || string.IsNullOrEmpty(profile.Transport))
                                continue;

                            SettingsProfileBag newProfile = new SettingsProfileBag();
                            newProfile.DeviceDefinitionId = ID;
                            newProfile.Name = profile.Name;
                            newProfile.Template = profile.Template;
                            newProfile.Transport = profile.Transport;
                            SettingsProfileItem item = new SettingsProfileItem(newProfile);
                            item.Update();
                        }
                    }
                }
            }
            if (SupportDeviceMapper)
            {
                MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
                List<DeviceFieldProperty> installableMessageFields = new List<DeviceFieldProperty>();

                IEnumerable<DeviceFieldProperty> deviceDefinedFields = InstallMessageFields(ns);
                // Rules out any non-List result, because the cast below would fail. An array, for
                // example, throws here.
                if (deviceDefinedFields != null && deviceDefinedFields as List<DeviceFieldProperty> == null)
                {
                    throw new InvalidOperationException("InstallMessageFields must return a List<DeviceFieldProperty> object or null.");
                }
                if (deviceDefinedFields == null)
                {
                    deviceDefinedFields = new List<DeviceFieldProperty>();
                }
                // The device-defined list is always non-null from here on, so the null check below
                // always passes.
                InstallMessageFields(ns, (List<DeviceFieldProperty>)deviceDefinedFields);

                IEnumerable<DeviceFieldProperty> genericFields = InstallDefaultMessageFields(ns);
                if (deviceDefinedFields != null)
                {
                    installableMessageFields = new List<DeviceFieldProperty>(deviceDefinedFields);
                }
                if (genericFields != null)
                {
                    installableMessageFields.AddRange(genericFields);
                }

                if (installableMessageFields.Count > 0)
                {
                    // Fields already attached to this definition are dropped using
                    // DeviceFieldProperty equality. Only new fields are written and mapped.
                    List<DeviceFieldProperty> listExisting = new List<DeviceFieldProperty>(this.DeviceFieldProperties);

                    // Remove existing
                    installableMessageFields.RemoveAll(dfp => listExisting.Contains(dfp));

                    MessageFieldWriter mfw = new MessageFieldWriter();

                    foreach (DeviceFieldProperty fp in installableMessageFields)
                    {
                        mfw.Add(fp.MessageField);
                    }
                    // Writes the new message fields. Their database IDs are not known on these
                    // objects, so they are looked up again below.
                    mfw.Update();
                    List<MessageField> missingFields = new List<MessageField>();

                    // match new message fields with what's currently in the DB so that we get the right
                    // MessageFieldEntries when we update the mapper template later

                    MessageFieldReader mfr = new MessageFieldReader();
                    // All stored fields are reloaded and matched by MessageField equality to get
                    // the persisted ID for each new field. A field with no match is neither
                    // attached nor mapped.
                    var missingFieldList = new List<MessageField>(mfr.LoadAll());

                    foreach (DeviceFieldProperty fp in installableMessageFields)
                    {
                        foreach (MessageField fld in missingFieldList)
                        {
                            if (fp.MessageField.Equals(fld))
                            {
                                missingFields.Add(fld);
                                // Attaches the field to this definition with the per-field
                                // save-changes-only flag.
                                DAO.AddMessageFieldEntry(fld.ID, fp.SaveChangesOnly);
                                break;
                            }
                        }
                    }

                    Update();
                    // Cleared so that lookups made while building the mapper, such as
                    // FindMessageField, see the fields just written.
                    MessageFieldReader.ClearCache();
                    DeviceDefinitionMapperTemplate dm = null;
                    // An existing mapper template is extended with entries for the new fields. A
                    // new one is created only when none is linked.
                    if (DAO.DeviceMessageMapperTemplateID > 0)
                    {
                        dm = new DeviceDefinitionMapperTemplate();
                        dm.LoadByID(DAO.DeviceMessageMapperTemplateID);

                    }
                    if (dm == null)
                    {
                        dm = new DeviceDefinitionMapperTemplate();
                        // Example: a definition named "ABC" gets a template named "ABC Default
                        // mapper".
                        dm.Name = strName + " Default mapper";
                        dm.DeviceDefinitionId = ID;
                    }

                    foreach (MessageField inField in missingFields)
                    {
                        // The generic mapping is tried first. The device's own mapping is used
                        // only for fields it returns null for. A field with no entry from either
                        // is left unmapped.
                        MessageFieldDictionaryEntry? mapperEntry = InstallDefaultMapperEntryForDefaultMessageField(inField, dm);
                        if (mapperEntry == null)
                        {
                            mapperEntry = InstallDefaultMapperEntryFor(inField, dm);
                        }
                        // add the entry
                        if (mapperEntry != null)
                        {
                            dm.AddFieldEntry(mapperEntry.Value);
                        }
                    }

                    dm.Update();
                    // The template ID is stored even if it was newly created, so later setups
                    // reuse the same template.
                    this.DAO.DeviceMessageMapperTemplateID = dm.ID;
                    Update();
                }
            }
        }        
        protected abstract MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper);
        protected abstract string NamespaceName { get; }        
		protected abstract DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand);             
        private void m_UpdateDevicePasswords(int iDeviceDefinitionID)
        {
            // Runs only for definitions that support passwords. Devices whose password is already
            // set are never changed.
            if (SupportsDevicePassword)
            {
                DeviceReader dr = new DeviceReader();

                IEnumerable<DeviceBag> iEnumerator = null;

                // We wrap the call to GetByDeviceDefinition in a try-catch statement in case something happens. This way we can still install the rest of
                // the device. 
                try
                {
                    // A failure while listing devices is logged and skipped, so the rest of
                    // install or upgrade still runs.
                    iEnumerator = dr.GetByDeviceDefinition(iDeviceDefinitionID);
                }
                catch (Exception e)
                {
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                }

                if (iEnumerator != null)
                {
                    foreach (DeviceBag db in iEnumerator)
                    {
                        Device d = new Device();
                        try
                        {
                            d.LoadByID(db.ID);
                            // Only empty or null passwords are replaced with the type's default.
                            if (string.IsNullOrEmpty(d.DevicePassword))
                            {
                                d.DevicePassword = DefaultDevicePassword;
                                d.Update();
                                m_nlog.Info("The default device password of device definition {0} was set for device = {1} since the device password was null or empty.", this, d.ID);
                            }
                        }
                        catch (NotFoundException e)
                        {
                            m_nlog.ErrorException(e.GetType().ToString(), e);
                        }
                    }
                }
            }
        }
        #region Supported Commands


        /// <summary>
        /// Registers a 'generic' command that forms an extension to the commands supported by the device definition.     
        /// Can only be used for commands that do not override the behaviour of the device definition.
        /// Try RegisterCommand(GateCmd gateCommand) and RegisterCommands(IEnumerable<GateCmd> enGateCommand) if possible. 
        /// </summary>
        /// <param name="gateCmd"></param>
        /// <param name="arrTransport"></param>
        public virtual void RegisterCustomCommand(GateCmd gateCmd, string[] arrTransport)
        {
            m_UpdateCustomCommand(gateCmd, arrTransport, false);
        }        
        public virtual void UnregisterCustomCommand(GateCmd gateCmd)
        {
            m_UpdateCustomCommand(gateCmd, null, true);            
        }
        private void m_UpdateCustomCommand(GateCmd gateCmd, string[] arrTransport, bool bDelete)
        {
            if (gateCmd == null)
            {
                throw new ArgumentNullException("RegisterCustomCommand() Gate Command object is null");
            }
            // Custom commands must share the definition's protocol ID, the same rule
            // RegisterCommands applies.
            if (gateCmd.Namespace != ProtocolID)
            {
                throw new InvalidOperationException("Gate Command namespace must match device definition protocol ID");
            }
            // Commands that the definition itself accepts through RegisterCommad are rejected
            // here, so built-in registrations cannot be changed or removed by this path.
            if (RegisterCommad(gateCmd).HasValue)
            {
                throw new InvalidOperationException("Cannot change an original command with this method");
            }
            DAO.RegisterCommand(gateCmd.ID, arrTransport, bDelete);
            Update();
        }
        public virtual void RegisterCommands(IEnumerable<GateCmd> enGateCommand)
        {
            // Register commands for this device
            foreach (GateCmd gateCmd in enGateCommand)
            {
                // Incoming commands and commands from other protocols are skipped without error,
                // as are commands the definition returns no property for.
                if (gateCmd.Outgoing && gateCmd.Namespace == ProtocolID)
                {
                    DeviceDefinitionCommandProperty? oCommandProperty = RegisterCommad(gateCmd);                    
                    if (oCommandProperty.HasValue)
                    {
                        DAO.RegisterCommand(gateCmd.ID, oCommandProperty.Value.Transports, false);
                    }
                }				
            }                     
            // A single update is made after all registrations instead of one per command.
            Update();
        }
        /// <summary>
        /// Registeres a command with a device definition. Commands must be registered in order for the device definition to be able to send it. 
        /// </summary>
        /// <param name="gateCmd">Outgoing command to be sent to a device.</param>
        /// <exception cref="InvalidOperationException">Invalid outgoing command or gataCmd Namespace does not match device definition ProtocolID</exception>
        public void RegisterCommand(GateCmd gateCmd)
        {
            // Alias 0 means no alias.
            RegisterCommand(gateCmd, 0);
        }
        public void RegisterCommand(GateCmd gateCmd, int iGateCmdAliasID)
        {
            if (gateCmd.Outgoing && gateCmd.Namespace == ProtocolID)
            {
                // Get transport list from gatecommand based on iGateCmdAliasID
                WelmeRel.Online.Command.Template.TemplateCmdReader tcr = new WelmeRel.Online.Command.Template.TemplateCmdReader();
                List<WelmeRel.Online.Command.Template.TemplateCmdStepBag> allSteps =
                    new List<WelmeRel.Online.Command.Template.TemplateCmdStepBag>(tcr.GetSteps(iGateCmdAliasID));

                string[] transport = null;
                // The transports come from the first step of the alias template. When the alias
                // has no steps, transport stays null.
                if (allSteps.Count > 0)
                    transport = allSteps[0].Transport;
                                
                // Unlike RegisterCommands, this path does not ask RegisterCommad, so any outgoing
                // command of the matching protocol is accepted.
                DAO.RegisterCommand(gateCmd.ID, transport, iGateCmdAliasID, false);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Unable to register {0}. Outgoing = {1}, Namespace =  {2}", gateCmd.Name, gateCmd.Outgoing, gateCmd.Namespace));
            }
            Update();
            
        }

        public void UnregisterCommandAlias(GateCmd gateCmd)
        {
            // Clearing an alias is done by registering the command again with alias 0. It throws
            // for the same commands RegisterCommand rejects.
            RegisterCommand(gateCmd, 0);
        }

        /// <summary>
        /// Removes a command from the device definition
        /// </summary>
        /// <param name="gateCmd"></param>
        public void UnregisterCommand(GateCmd gateCmd)
        {
            // Removes the command whatever its direction or namespace, with no protocol check.
            DAO.RegisterCommand(gateCmd.ID, null, true);            
            Update();
        }
        /// <summary>
        /// Gets all command aliases for this device definition
        /// </summary>
        /// <returns>A dictionary where iGateCmdAliasID is the key and iGateCmdID is the mapped value.</returns>
        public IDictionary<int, int> GetCommandAliases()
        {
            return DAO.GetCommandAliases();
        }


        /// <summary>
        /// Returns a list of all commands available for this device definition.
        /// </summary>
        /// <returns></returns>
        #region Suppress FxCop-warnings

        [SuppressMessage("Microsoft.Design", "CA1024")]
        #endregion
        public IEnumerable<GateCmd> GetAvailableCommands()
        {
            // Evaluated lazily. RegisterCommad runs for each command as the caller enumerates.
            GateCmdReader cr = new GateCmdReader();

            foreach (GateCmd gateCmd in cr.GetByProtocol(ProtocolID, true))
            {
                DeviceDefinitionCommandProperty? oPlugin = null;
                try
                {
                    // An exception from RegisterCommad is treated the same as "not supported", so
                    // the command is simply left out.
                    oPlugin = RegisterCommad(gateCmd);
                }
                catch (Exception) //Just suppress 
                {
                    
                }
                // Template commands are always listed, even when the definition does not register
                // them.
                if (oPlugin != null || gateCmd is TemplateCmdExe)
                {
                    // Found the right command, plugin intance supports.
                    yield return gateCmd;
                }
            }
        }

        #endregion

        #region Supported fields
        /// <summary>
        /// Get all availabe fields for this device definition
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DeviceFieldProperty> GetAvailableMsgFieldDictEntries()
        {
            MessageNamespace ns = null;
            try
            {
                ns = MessageNamespace.GetMessageNamespace(NamespaceName);
            }
            catch (NotFoundException)
            {
                // Returns null, not an empty sequence, when the namespace has not been created
                // yet, meaning setup has not run.
                return null;
            }


            List<DeviceFieldProperty> fieldDictEntries = new List<DeviceFieldProperty>();
            // Builds the same field list that setup would install, but writes nothing to the
            // database.
            IEnumerable<DeviceFieldProperty> entries = InstallMessageFields(ns);
            if (entries != null)
            {
                fieldDictEntries.AddRange(entries);
            }
            InstallMessageFields(ns, fieldDictEntries);            
            IEnumerable<DeviceFieldProperty> defaultFields = InstallDefaultMessageFields(ns);
            if (defaultFields != null)
            {
                fieldDictEntries.AddRange(defaultFields);
            }
            return fieldDictEntries;
        }
        /// <summary>
        /// Adds a message field to this device definition
        /// </summary>
        /// <param name="iFieldID"></param>           
        /// <param name="bDefaultSaveChangesOnly"></param>           
        public void AddMessageFieldEntry(int iFieldID, bool bDefaultSaveChangesOnly)
        {
            DAO.AddMessageFieldEntry(iFieldID, bDefaultSaveChangesOnly);
        }
        /// <summary>
        /// Removes a message field from the device definition
        /// </summary>
        /// <param name="iFieldID"></param>
        public void RemoveMessageFieldEntry(int iFieldID)
        {            
            DAO.RemoveMessageFieldEntry(iFieldID);
        }        
        #endregion                

        /// <summary>
        /// Temporary method to wrap protected readonly property to allow reflection
        /// </summary>
        /// <returns></returns>
        public string NamespaceNameWrapper
        {
            get
            {
                return NamespaceName;
            }
        }
        /// <summary>
        /// Temporary method to wrap protected readonly property to allow reflection
        /// </summary>
        /// <returns></returns>
        public string ProtocolIDWrapper
        {
            get
            {
                return ProtocolID;
            }
        }
        /// <summary>
        /// Override this method to specify default meta fields for your DeviceDefinition.
        /// These fields will not be stored in the database until explictly specified on
        /// Device level.
        /// </summary>
        /// <param name="listMetaFields">A list to add the meta fields to.</param>
        protected virtual void SetDefaultMetaFields(List<DeviceDefinitionMetaField> listMetaFields)
        {
        }
        /// <summary>
        /// Returns an IEnumerable of all meta fields for this DeviceDefinition.
        /// A meta field is a field not stored in the database until an update operation is called.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DeviceDefinitionMetaField> GetMetaFields()
        {
            // Enumerated lazily. Stored meta fields come first, followed by defaults whose names
            // are not stored.
            foreach (DeviceDefinitionMetaField metaField in DAO.MetaFields)
            {
                yield return metaField;
            }
            this.m_SetDefaultMetaFields();
            foreach (DeviceDefinitionMetaField metaField in m_defaultMetaFields)
            {
                // Those overwritten by a specific DeviceDefinition will not be shown. 
                bool bOverwritten = false;
                // A stored field with the same name hides the default one. Names are compared
                // case-sensitively.
                foreach (DeviceDefinitionMetaField metaField2 in DAO.MetaFields)
                {
                    if (metaField.Name == metaField2.Name)
                    {
                        bOverwritten = true;
                        break;
                    }
                }
                if (!bOverwritten)
                {
                    yield return metaField;
                }
            }
        }
        /// <summary>
        /// Returns the meta field specified by name, or null if no meta field with the sepcified 
        /// name could be found.
        /// </summary>
        /// <param name="name">The name of the meta field.</param>
        /// <returns></returns>
        public DeviceDefinitionMetaField GetMetaFieldByName(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            foreach (DeviceDefinitionMetaField metaField in DAO.MetaFields)
            {
                // Stored fields take precedence over defaults with the same name, matching
                // GetMetaFields.
                if (metaField.Name == name) return metaField;
            }
            this.m_SetDefaultMetaFields();
            foreach (DeviceDefinitionMetaField metaField in m_defaultMetaFields)
            {
                if (metaField.Name == name) return metaField;
            }
            return null;
        }

        private void m_SetDefaultMetaFields()
        {            
            // Defaults are built once per instance and then cached, so SetDefaultMetaFields runs
            // at most once per object.
            if (m_defaultMetaFields == null)
            {
                m_defaultMetaFields = new List<DeviceDefinitionMetaField>();
                this.SetDefaultMetaFields(m_defaultMetaFields);
            }
        }

        /// <summary>
        /// The guid for this device type. Predefined by each standard WelmeRel device type.
        /// </summary>
        [Serialize]
        public abstract Guid DefaultGuid { get; }
        
        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        [Serialize]
        public abstract string Name { get; }
        /// <summary>
        /// Gets the device type description.
        /// </summary>
        [Serialize]
        public abstract string Description { get; }

        /// <summary>
        /// Gets the id of this device.
        /// </summary>
        [Serialize(Name = "id")]
        public override int ID
        {
            get
            {
                return base.ID;
            }
        }

        /// <summary>
        /// Gets the message namespace id for this device type.
        /// </summary>
        [Serialize]
        public virtual int NamespaceId
        {
            get
            {
                return DAO.NamespaceId;
            }
            set
            {
                DAO.NamespaceId = value;
            }
        }
        /// <summary>
        /// Gets the message namespace for this device type.
        /// </summary>
        [Serialize]
        public virtual MessageNamespace Namespace
        {
            get
            {
                // Cached on first read and not refreshed when NamespaceId changes later on this
                // object.
                if (m_msgNamespace == null)
                {
                    m_msgNamespace = MessageNamespace.GetMessageNamespace(NamespaceId);
                }
                return m_msgNamespace;
            }
        }
        /// <summary>
        /// Gets a string describing the IMEI label of this device. By default the label is set to 'IMEI'.
        /// </summary>
        [Serialize]
        public virtual string DeviceIdentifierLabel
        {
            get { return "IMEI"; }
        }        
        public virtual bool Upgradable
        {
            get
            {
                return DAO.Upgradable;
            }
            set
            {
                DAO.Upgradable = value;
            }
        }
        public Guid Guid
        {
            get
            {
                return DAO.Guid;
            }
            set
            {
                DAO.Guid = value;
            }
        }
		[Serialize]
		public virtual IEnumerable<DeviceFieldProperty> DeviceFieldProperties
        {
            get
            {
                return DAO.DeviceFieldProperties;
            }
        }
        /// <summary>
        /// Gets the supported commands for this device type.
        /// </summary>
        #region Suppress FxCop-warnings

        [SuppressMessage("Microsoft.Naming", "CA1720")]
        #endregion
        [Serialize]
        // Used by Manager
        public virtual IEnumerable<DeviceDefinitionCommandProperty> SupportedCommands
        {
            #region Suppress FxCop-warnings

            get
            #endregion
            {
                return DAO.SupportedCommands;             
            }
        }

        /// <summary>
        /// Gets an IEnumerable and each element in the IEnumerable is a TrackerListeners transport name of the device type.
        /// </summary>
		public virtual string[] SupportedTransports
        {
            get
            {
                ListenerReader reader = new ListenerReader();
                List<string> listTransport = new List<string>();
				foreach (NmeaListener tl in reader.LoadableInstances)
                {
                    // Listeners are matched to this definition by protocol ID, ignoring case with
                    // invariant culture.
                    if (string.Compare(ProtocolID, tl.ProtocolID, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        listTransport.Add(tl.Transport);
                    }
                }
                // Returns null, not an empty array, when no listener serves this protocol.
                return listTransport.Count == 0 ? null : listTransport.ToArray();
            }
        }

        /// <summary>
        /// Returns true if this device definition can return odometer readings.
        /// </summary>
        [Serialize]
        public virtual bool SupportsOdometer
        {
            get { return false; }
        }
        /// <summary>
        /// Returns an array of accumulation odometer signal names that should be
        /// accumulated into the Gate's odometer.
        /// </summary>
        [Serialize]
        public virtual string[] OdometerAccSignals
        {
            get { return null; }
        }
        /// <summary>
        /// Returns an array of delta odometer signal names that should be
        /// accumulated into the Gate's odometer.
        /// </summary>
        [Serialize]
        public virtual string[] OdometerDeltaSignals
        {
            get { return null; }
        }
        public virtual bool TrustOdometerInFatPoint
        {
            get { return false; }
        }
        public Guid TrackFilterSettingsGuid
        {
            get
            {
                return DAO.TrackFilterSettingsGuid;
            }
            set
            {
                DAO.TrackFilterSettingsGuid = value;
            }
        }
        public string TrackFilterSettingsName
        {
            get;
            set;
        }
		#region Protected methods
        
        /// <summary>
        /// By implementing this virtual method derived classes can supply
        /// default profiles for a device definition.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<ProfileViewObject> SupplyDefaultSettingsProfiles()
        {
            return null;
        }

        protected virtual DeviceDefinitionDAOSQL DAO
        {
            get
            {
                // The cast relies on the constructor having set a DeviceDefinitionDAOSQL as the
                // DAO object.
                return (DeviceDefinitionDAOSQL)DaoBaseObject;
            }
        }        
		#endregion
		public void AddMetaField(DeviceDefinitionMetaField metaField)
        {
            DAO.AddMetaField(metaField);
        }
        public void ClearMetaFields() // Used by Manager
        {
            DAO.ClearMetaFields();
        }

        public bool ShouldResetDevices()
        {
            return DAO.ShouldResetDevices();
        }

        // Logger
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        MessageNamespace m_msgNamespace = null;
        DeviceDefinitionMapperTemplate m_MessageMapperTemplate = null; 
        List<DeviceDefinitionMetaField> m_defaultMetaFields = null;
    }
}
