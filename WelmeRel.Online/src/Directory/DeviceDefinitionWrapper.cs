/*
 * Wraps one DeviceDefinition and writes edits into it. Update validates scripts first. Then,
 * inside one AutoTransaction, it rewrites the definition's own fields, its message field
 * dictionary and default mapper template (only when mapper support is on), its commands, custom
 * template commands and aliases, its settings profiles and a raw SQL flag step. After the commit,
 * if the definition reported that devices should be reset, the devices that use it are
 * disconnected through a trusted server connection. Import and Export convert a view object from
 * and to XML. CopyMapper rebuilds a chosen mapper, and Remove deletes the definition only when no
 * device refers to it.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

using Privitix.Message;
using WelmeRel.Online.Message;
using Privitix.Nmea.Command;
using Privitix.Geo;
using System.IO;
using Privitix.Validation;
using System.Xml.Serialization;
using System.Xml;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Command;
using NLog;
using WelmeRel.Online.Command.Template;
using Privitix.Collections;
using Privitix.Functional.Linq;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Holds a single definition plus the MapperValidation flag, which is read only by
    /// m_updateMapperTemplate; all other state lives in the wrapped DeviceDefinition and the
    /// database.
    /// </summary>
    public class DeviceDefinitionWrapper
    {
        // Logging
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        // Members
        DeviceDefinition m_deviceDefinition = null;
        /// <summary>
        /// Has no effect when Update skips the mapper template step, that is when no dictionary
        /// entries are passed or the definition lacks mapper support.
        /// </summary>
        bool m_bMapperValidation = false;


        // Constructs a wrapper for an existing instance
        public DeviceDefinitionWrapper(DeviceDefinition deviceDefinition)
        {
            // The instance is used exactly as given, without reloading, so its ID and current
            // values come from the caller.
            m_deviceDefinition = deviceDefinition;
        }

        // Constructs a wrapper for an existing instance
        public DeviceDefinitionWrapper(string strDeviceType, int iDeviceDefinitionID)
        {
            // Expects "assembly,type": for "Asm,Ns.Type" a[0] is "Asm" and a[1] is "Ns.Type".
            // Parts are not trimmed, so "Asm, Ns.Type" yields " Ns.Type". A string without a comma
            // throws IndexOutOfRangeException, and any parts after the second are ignored.
            string[] a = strDeviceType.Split(',');

            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["assembly_name"] = a[0];
            dict["type_name"] = a[1]; 

            LoadableType lt = new LoadableType(dict, iDeviceDefinitionID); 
            // The second argument to TypeManager.Load is true only for a positive ID, so an ID of
            // 0 or below is passed with false.
            m_deviceDefinition = (DeviceDefinition)TypeManager.Load(lt, (iDeviceDefinitionID > 0));  
        }

        /// <summary>
        /// Returns this device definition. 
        /// </summary>
        public DeviceDefinition DeviceDefinition
        {
            get { return m_deviceDefinition; }
        }

        /// <summary>
        /// Updates this device definition from a view object.
        /// </summary>
        public int Update(DeviceDefinitionViewObject ddvo)
        {
            // A missing MessageFieldDictionary turns both the entries and the scripts into null.
            // Null entries make Update skip the dictionary and mapper template step, and null
            // scripts skip script validation.
            return Update(ddvo.Name,
                          ddvo.Description,
                          ddvo.TrackFilterSettingsGuid,
                          ddvo.Upgradable,
                          ddvo.Guid,
                          ddvo.MessageFieldDictionary != null ? ddvo.MessageFieldDictionary.Entries : null,
                          ddvo.Commands,
                          ddvo.Profiles,
                          ddvo.MessageFieldDictionary != null ? ddvo.MessageFieldDictionary.Scripts : null,
                          ddvo.MetaFields,
                          ddvo.TripDefinition != null ? ddvo.TripDefinition : null);
        }

        /// <summary>
        /// Updates this device definition.
        /// </summary>
        /// <param name="strName">The name.</param>
        /// <param name="strDescription">The description.</param>
        /// <param name="bUpgradable">If the device is upgradable or not.</param>
        /// <param name="guid">The Gid of the device.</param>
        /// <param name="arrMsgFieldDict">The message field dictionary..</param>
        /// <param name="arrCommands">The commands.</param>
        /// <param name="arrProfiles">The profiles.</param>
        /// <param name="arrMsgFieldDictScripts">The message field dictionary scripts.</param>
        /// <param name="arrMetaFields">The meta fields.</param>
        /// <returns>Returns the id of the updated device definition.</returns>
        public int Update(string strName,
                          string strDescription,
                          Guid trackFilterTemplateGuid,
                          bool bUpgradable,
                          Guid guid,
                          MsgFieldDictEntryViewObject[] arrMsgFieldDict,
                          CommandViewObject[] arrCommands,
                          ProfileViewObject[] arrProfiles,
                          MsgFieldDictScriptViewObject[] arrMsgFieldDictScripts,
                          DeviceDefinitionMetaFieldBag[] arrMetaFields,
                          MsgFieldDictTripDefinitionViewObject tripDefinition)
        {
            // Will throw an exception here if one of the added scripts is invalid
            m_validateScripts(arrMsgFieldDictScripts);

            // Captured inside the transaction but acted on only after the commit, so devices are
            // disconnected only when every save succeeded.
            bool shouldReset = false;

            // Commit is reached only if none of the steps below throws; script validation already
            // ran before this point, so an invalid script stops Update before any write.
            using ( AutoTransaction autoTrans = new AutoTransaction())
            {
                // Runs first so the later steps see the new name, namespace ID and saved
                // definition; its return value is the reset flag.
                shouldReset = m_updateDeviceDefinition(strName, strDescription, trackFilterTemplateGuid, bUpgradable, guid, arrMetaFields);

                // When this is false, the stored dictionary entries and mapper template are left
                // untouched.
                if (arrMsgFieldDict != null && DeviceDefinition.SupportDeviceMapper)
                {
                    // The default namespace supplies the output fields, while input fields are
                    // looked up in the definition's own namespace; the same reader serves both
                    // helper calls.
                    MessageNamespace gateNs = MessageNamespace.GetDefaultNamespace();
                    MessageFieldReader mfr = new MessageFieldReader();

                    // Updates the message field dictionary of the device definition.
                    m_updateMsgFieldDict(arrMsgFieldDict, gateNs, mfr);


                    // Updates the table device_def_map_tmpl, msg_field_dict_entry and msg_field_dict_script. 

                    m_updateMapperTemplate(strName, arrMsgFieldDict, gateNs, mfr, arrMsgFieldDictScripts, tripDefinition);

                }

                // Commands
                m_updateCommands(arrCommands);

                // Custom commands
                m_createCustomCommands(arrCommands);
                
                // Profiles
                m_updateProfiles(arrProfiles, this.DeviceDefinition.ID, this.DeviceDefinition.SupportsSettingsProfiles);

                // This cannot be in m_updateDeviceDefinition because we will create deadlocks.
                UpdateDAO dao = new UpdateDAO();
                // Runs after the dictionary and mapper writes, so it sees the entries they created
                // in this same transaction.
                dao.UpdateSaveChangesOnly(this.DeviceDefinition.ID);

                autoTrans.Commit();
            }

            // Throw all connected devices otherwise the connected devices might not use the new device definition settings. 
            if ( shouldReset )
            {
                // Collects the IDs of every device bound to this definition so that a single
                // disconnect command can cover all of them.
                List<int> list = new List<int>(); 
                DeviceReader reader = new DeviceReader(); 
                foreach ( DeviceBag db in reader.GetByDeviceDefinition(DeviceDefinition.ID) )
                {
                    list.Add(db.ID); 
                }

                // No server connection is opened when no device uses the definition.
                if ( list.Count > 0 )
                {
                    WelmeRelClientTrust clientTrust = new WelmeRelClientTrust();
                    // Connects, sends one DisconnectDeviceCmdBuilder whose DeviceIDs mode tells it
                    // the array holds device IDs, then disconnects.
                    clientTrust.ConnectTrusted();

                    // Disconnect with all connected devices
                    clientTrust.CmdToServer(new DisconnectDeviceCmdBuilder(list.ToArray(),
                            DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.DeviceIDs));

                    clientTrust.Disconnect();
                }
            }

            // The returned ID is the one the wrapped definition has after the updates.
            return DeviceDefinition.ID;
        }

        /// <summary>
        /// Sets or gets if the mapper should validate before updated, if true and if the mapper is invalid  an exeption will be thrown. The default 
        /// value is false.
        /// </summary>
        public bool MapperValidation
        {
            get { return m_bMapperValidation; }
            set { m_bMapperValidation = value; }
        }

        /// <summary>
        /// Removes a device definition.
        /// </summary>
        public void Remove()
        {
            DeviceReader deviceReader = new DeviceReader();
            IEnumerable<DeviceBag> listDevices = deviceReader.GetByDeviceDefinition(DeviceDefinition.ID);

            // The enumerable is copied into a list only to count it; a single linked device is
            // enough to refuse removal.
            if (new List<DeviceBag>(listDevices).Count > 0)
            {
                throw new InvalidOperationException("This instance is linked to one or many devices (listed below) and cannot be deleted.");
            }

            // The mapper template, if any, is removed before the definition itself; each object is
            // first marked with Remove and then written with Update.
            DeviceDefinitionMapperTemplate dmt = DeviceDefinition.DeviceMessageMapperTemplate;

            if (dmt != null)
            {
                dmt.Remove();
                dmt.Update();
            }

            DeviceDefinition.Remove();
            DeviceDefinition.Update();
        }

        /// <summary>
        /// Process an xml string as a device definition.
        /// </summary>
        /// <param name="strXml">The xml string to process.</param>
        /// <returns>The device definition.</returns>
        public static DeviceDefinitionViewObject Import(string strXml)
        {
            // Stays null if deserialization fails, which lets the single check below report every
            // kind of failure the same way.
            DeviceDefinitionViewObject ddvo = null;

            // Any exception from XmlSerializer or the reader is swallowed here and then surfaces
            // as ArgumentException("Invalid input.") from the check below.
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(DeviceDefinitionViewObject));

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // A document with a DTD makes the reader throw, and with no resolver no external
                // entity is fetched; both cases end in the same ArgumentException.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;

                using (StringReader sr = new StringReader(strXml))
                using (XmlReader xr = XmlReader.Create(sr, readerSettings))
                {
                    ddvo = (DeviceDefinitionViewObject)ser.Deserialize(xr);
                }
            }
            catch (Exception)
            {
            }

            // The minimum an import needs: a loadable type, a non-empty name and description, and
            // a commands array, which may be empty.
            if (ddvo == null ||
                ddvo.LoadableType == null ||
                string.IsNullOrEmpty(ddvo.Name) ||
                string.IsNullOrEmpty(ddvo.Description) ||
                ddvo.Commands == null)
            {
                throw new ArgumentException("Invalid input.");
            }

            // When the XML carries a GUID, the import binds to the stored definition with that
            // GUID, so a later Update changes that record. ID -1 is set when none matches.
            if (ddvo.Guid != default(Guid))
            {
                DeviceDefinitionReader ddr = new DeviceDefinitionReader();
                DeviceDefinition dd = ddr.GetByGuid(ddvo.Guid);

                ddvo.ID = -1;

                if (dd != null)
                {
                    ddvo.ID = dd.ID;
                }
            }
            else
            {
                // Without a GUID, the import is accepted only when no stored definition has the
                // same loadable type; then it receives a fresh GUID while its ID keeps the
                // deserialized value.
                DeviceDefinitionReader ddr = new DeviceDefinitionReader();
                IList<DeviceDefinition> devices = new List<DeviceDefinition>(ddr.LoadByType(ddvo.LoadableType.Type));

                if (devices.Count == 0)
                {
                    ddvo.Guid = Guid.NewGuid();
                }
                else
                {
                    // Hands the matching definitions and the parsed view object to the caller
                    // instead of creating a second definition of that type.
                    throw new ExistingDevicesException(devices, ddvo);
                }
            }

            return ddvo;
        }

        /// <summary>
        /// Returns an view object for a device definition. Can be used to serialize the object and later get back the object with Import. 
        /// </summary>
        /// <param name="ddvo">The view object representing the device definition.</param>
        /// <returns>The xml string representing the object.</returns>
        public static string Export(DeviceDefinitionViewObject ddvo)
        {
            string xml;

            XmlWriterSettings settings = new XmlWriterSettings();
            // Indentation only affects layout; the content is produced by
            // Privitix.Serialization.Xml inside a hand-written DeviceDefinition element.
            settings.Indent = true;

            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(ms, settings))
                {
                    writer.WriteStartElement("DeviceDefinition");
                    Privitix.Serialization.Xml.Serialize(ddvo, writer, SerializeAttribute.DefaultNamespace);
                    writer.WriteEndElement();
                    writer.Flush();
                    // Flush and Close push every byte into ms. Close leaves ms open because
                    // XmlWriterSettings.CloseOutput defaults to false, so the stream can still be
                    // rewound and read.
                    writer.Close();

                    // The writer leaves the position at the end, so it must go back to 0 before
                    // ReadToEnd, or the result would be empty.
                    ms.Position = 0;
                    StreamReader sr = new StreamReader(ms);
                    xml = sr.ReadToEnd();
                }
            }

            return xml;
        }

        /// <summary>
        /// Rebuilds the mapper with ID iMapperID from the given arrays in its own transaction. Both
        /// arrays must be non-null because they are enumerated directly. Unlike Update, scripts are
        /// not evaluated first.
        /// </summary>
        public void CopyMapper(int iMapperID, MsgFieldDictEntryViewObject[] arrMsgFieldDict, MsgFieldDictScriptViewObject[] arrMsgFieldDictScripts, MsgFieldDictTripDefinitionViewObject tripDefinition)
        {
            using (AutoTransaction at = new AutoTransaction())
            {
                DeviceDefinitionMapper mapper = new DeviceDefinitionMapper();
                mapper.LoadByID(iMapperID);

                // Remove, add later
                mapper.ClearFieldEntries();
                // All entries, scripts and trip definitions are cleared and saved before
                // re-adding, so the mapper ends up holding only what the arrays describe.
                mapper.ClearScripts();
                mapper.ClearTripDefinitions();
                mapper.Update();
                
                MessageFieldReader mfr = new MessageFieldReader();
                MessageNamespace inputNamespace = DeviceDefinition.Namespace;
                MessageNamespace gateNs = MessageNamespace.GetDefaultNamespace();

                // Only enabled entries whose input name resolves in this definition's namespace
                // and whose output resolves in the default namespace are added; any other entry is
                // dropped without error.
                foreach (MsgFieldDictEntryViewObject mViewObj in arrMsgFieldDict)
                {
                    if (mViewObj.Enabled)
                    {
                        MessageField? input = mfr.FindMessageField(mViewObj.Input, inputNamespace);
                        MessageField? output = mfr.FindMessageField(mViewObj.Output, gateNs);

                        if (input != null && output != null)
                        {
                            mapper.AddFieldEntry(mapper.NewFieldEntry(input.Value, output.Value, mViewObj.Multiplicator, mViewObj.Constant, mViewObj.SaveChangesOnly));
                        }
                    }
                }

                // A script is kept only if its output field resolves in the default namespace.
                foreach (MsgFieldDictScriptViewObject msViewObj in arrMsgFieldDictScripts)
                {
                    MessageField? output = mfr.FindMessageField(msViewObj.Output, gateNs);

                    if (output != null)
                    {                        
                        mapper.AddScript(mapper.NewScript(output.Value, msViewObj.Script));
                    }
                }

                // A trip definition is always added when given. Its output is the resolved field
                // or, if the name does not resolve, a null field; Type, ExtendedIdle and
                // MinimumIdleTime are copied either way.
                if (tripDefinition != null)
                {
                    MessageField? tripOutput = mfr.FindMessageField(tripDefinition.Output, gateNs);

                    if (tripOutput != null)
                    {
                        mapper.AddTripDefinition(mapper.NewTripDefinition(new MessageField?(tripOutput.Value), tripDefinition.Type, tripDefinition.ExtendedIdle, tripDefinition.MinimumIdleTime));
                    }
                    else
                    {
                        mapper.AddTripDefinition(mapper.NewTripDefinition(default(MessageField?), tripDefinition.Type, tripDefinition.ExtendedIdle, tripDefinition.MinimumIdleTime));
                    }
                }

                // A single save writes all re-added items, and the transaction commits only after
                // it.
                mapper.Update();

                at.Commit();
            }
        }

        #region Private methods
        // Updates the device definition
        private bool m_updateDeviceDefinition(string strName,
                                        string strDescription,
                                        Guid trackFilterTemplateGuid,
                                        bool bUpgradable,
                                        Guid guid,
                                        DeviceDefinitionMetaFieldBag[] arrMetaFields)
        {
            // The copied values are saved by the DeviceDefinition.Update call at the end of this
            // method.
            DeviceDefinition.DisplayName = strName;
            DeviceDefinition.DisplayDescription = strDescription;
            DeviceDefinition.Upgradable = bUpgradable;
            DeviceDefinition.Guid = guid;
            DeviceDefinition.TrackFilterSettingsGuid = trackFilterTemplateGuid;

            MessageNamespace ns = new MessageNamespace();

            try
            {
                // Finds the definition's namespace by name. On the first save it does not exist
                // yet, so the catch creates it with that name and ProtocolIDWrapper and saves it,
                // which gives it an ID.
                ns.LoadByName(DeviceDefinition.NamespaceNameWrapper);
            }
            catch (NotFoundException)
            {
                ns.Name = DeviceDefinition.NamespaceNameWrapper;
                ns.ProtocolID = DeviceDefinition.ProtocolIDWrapper;
                ns.Update();
            }

            // Links the definition to the namespace that was just found or created.
            DeviceDefinition.NamespaceId = ns.ID;

            // Meta fields
            m_updateMetaFields(arrMetaFields);

            // Asked before the definition is written; the flag goes back to Update, which uses it
            // after the commit.
            bool shouldReset = DeviceDefinition.ShouldResetDevices();

            DeviceDefinition.Update();

            return shouldReset;
        }

        // Validates input and updates the message field dictionary.
        private void m_updateMsgFieldDict(MsgFieldDictEntryViewObject[] arrMsgFieldDict, MessageNamespace gateNs, MessageFieldReader mfr)
        {
            // The loop runs over the fields the definition offers, not over the view objects. View
            // objects that name other fields are ignored, and offered fields that do not resolve
            // in the namespace are skipped.
            IEnumerable<DeviceFieldProperty> props = DeviceDefinition.GetAvailableMsgFieldDictEntries();

            bool bFound = false;

            foreach (DeviceFieldProperty prop in props)
            {
                // Reset for each offered field; it records whether any view object named that
                // field.
                bFound = false;
                MessageField? input = mfr.FindMessageField(prop.MessageField.Name, DeviceDefinition.Namespace);

                if (input != null)
                {
                    foreach (MsgFieldDictEntryViewObject mViewObj in arrMsgFieldDict)
                    {
                        // Matching is case-insensitive and stops at the first hit. With offered
                        // fields Speed and Fuel and one enabled view object "speed", Speed is
                        // added with its SaveChangesOnly value and Fuel is removed.
                        if (mViewObj.Input.Equals(prop.MessageField.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (mViewObj.Enabled)
                            {
                                DeviceDefinition.AddMessageFieldEntry(input.Value.ID, mViewObj.SaveChangesOnly);
                            }
                            else
                            {
                                DeviceDefinition.RemoveMessageFieldEntry(input.Value.ID);
                            }

                            bFound = true;

                            break;
                        }
                    }

                    if (!bFound)
                    {
                        // An offered field that no view object mentions is removed from the
                        // dictionary.
                        DeviceDefinition.RemoveMessageFieldEntry(input.Value.ID);
                    }
                }
            }

            // A single save covers every add and remove made in the loop.
            DeviceDefinition.Update();
        }

        // Updates the meta fields
        private void m_updateMetaFields(DeviceDefinitionMetaFieldBag[] arrMetaField)
        {
            // A null array leaves meta fields unchanged; this method only adds and never removes.
            if (arrMetaField != null)
            {
                foreach (DeviceDefinitionMetaFieldBag mfb in arrMetaField)
                {
                    DeviceDefinition.AddMetaField(new DeviceDefinitionMetaField(mfb));
                }
            }
        }

        // Validates all the added scripts
        private void m_validateScripts(MsgFieldDictScriptViewObject[] arrMsgFieldDictScripts)
        {
            // Does nothing for null scripts or when the definition lacks mapper support, which
            // matches the cases where Update writes no scripts.
            if (arrMsgFieldDictScripts != null)
            {
                if (DeviceDefinition.SupportDeviceMapper)
                {
                    MessageNamespace gateNs = MessageNamespace.GetDefaultNamespace();
                    MessageFieldReader mfr = new MessageFieldReader();

                    // Creates a temp scriptlist with the added input and run it on the dummy fieldlist to check if the script is valid. 
                    DeviceDefinitionMapperTemplate vmTmp = new DeviceDefinitionMapperTemplate();

                    foreach (MsgFieldDictScriptViewObject msScr in arrMsgFieldDictScripts)
                    {
                        // A script whose output does not resolve is not evaluated here and is
                        // dropped later in m_updateMapperTemplate.
                        MessageField? output = mfr.FindMessageField(msScr.Output, gateNs);

                        if (output != null)
                        {
                            MessageFieldDictionaryScript dictScr = vmTmp.NewScript(output.Value, msScr.Script);

                            List<MessageFieldDictionaryScript> scriptList = new List<MessageFieldDictionaryScript>();
                            scriptList.Add(dictScr);

                            // Each script runs alone against an empty record list and a track
                            // point built from a default Position and Velocity at the current UTC
                            // time. Any exception leaves this method and aborts Update before its
                            // transaction opens.
                            new FieldScriptEvaluator().Run(new List<GateMessageRecord>(), scriptList, new TrackPoint(new Position(), new Velocity(), DateTime.UtcNow), 0); // This method throws Exception    
                        }

                    }
                }
            }
        }

        // Update the message field dictionary template if the mapper functionality is used.
        private void m_updateMapperTemplate(string strName, MsgFieldDictEntryViewObject[] arrMsgFieldDict, MessageNamespace gateNs, MessageFieldReader mfr, MsgFieldDictScriptViewObject[] arrMsgFieldDictScripts, MsgFieldDictTripDefinitionViewObject tripDefinition)
        {
            // Reuses the definition's template or starts a new one, naming it from the display
            // name, so "Tracker X" gives "Tracker X Default mapper".
            DeviceDefinitionMapperTemplate mapper = DeviceDefinition.DeviceMessageMapperTemplate;

            // normally the template doesn't exist, but it will cause no harm to always make sure the "Default template" is created. 
            if (mapper == null)
            {
                mapper = new DeviceDefinitionMapperTemplate();
            }

            mapper.Name = strName + " Default mapper";
            mapper.DeviceDefinitionId = DeviceDefinition.ID;

            // Remove, add later
            mapper.ClearFieldEntries();
            // Entries and trip definitions are always cleared before re-adding. Scripts are
            // cleared only when a script array is given, so a null array keeps the stored scripts.
            mapper.ClearTripDefinitions();
            // This save writes the new name and definition ID together with the emptied lists; for
            // a new template it is the first save.
            mapper.Update();

            // Follows the same rule as CopyMapper: only enabled entries whose input and output
            // both resolve are added.
            foreach (MsgFieldDictEntryViewObject mViewObj in arrMsgFieldDict)
            {
                if (mViewObj.Enabled)
                {
                    MessageField? input = mfr.FindMessageField(mViewObj.Input, DeviceDefinition.Namespace);
                    MessageField? output = mfr.FindMessageField(mViewObj.Output, gateNs);

                    if (input != null && output != null)
                    {
                        // Adds the new mapping "message field 1" -> "gate message field"
                        mapper.AddFieldEntry(mapper.NewFieldEntry(input.Value, output.Value, mViewObj.Multiplicator, mViewObj.Constant, mViewObj.SaveChangesOnly));
                    }
                }
            }

            if (arrMsgFieldDictScripts != null)
            {
                mapper.ClearScripts();

                foreach (MsgFieldDictScriptViewObject msViewObj in arrMsgFieldDictScripts)
                {
                    MessageField? output = mfr.FindMessageField(msViewObj.Output, gateNs);

                    if (output != null)
                    {
                        MessageFieldDictionaryScript script = mapper.NewScript(output.Value, msViewObj.Script);

                        mapper.AddScript(script);
                    }
                }
            }
            
            // With no trip definition given, the template keeps none, because they were cleared
            // above.
            if (tripDefinition != null)
            {
                MessageField? tripOutput = mfr.FindMessageField(tripDefinition.Output, gateNs);

                if (tripOutput != null)
                {
                    MessageFieldDictionaryTripDefinition tripDef = mapper.NewTripDefinition(new MessageField?(tripOutput.Value), tripDefinition.Type, tripDefinition.ExtendedIdle, tripDefinition.MinimumIdleTime);
                    mapper.AddTripDefinition(tripDef);
                }
                else
                {
                    MessageFieldDictionaryTripDefinition tripDef = mapper.NewTripDefinition(default(MessageField?), tripDefinition.Type, tripDefinition.ExtendedIdle, tripDefinition.MinimumIdleTime);
                    mapper.AddTripDefinition(tripDef);
                }
            }
            
            // Validation runs after all items are added and before the save, so an exception from
            // Validate leaves this save unwritten.
            if (MapperValidation)
            {
                mapper.Validate(); // This should throw if an invalid input exits. 
            }
            
            mapper.Update();

            // Device definition gets a new mapperid in case one did not allready exist. 
            DeviceDefinition.DeviceMessageMapperTemplateID = mapper.ID;
            DeviceDefinition.Update();
        }

        // Updates the RegisterCommand and UnregisterCommand methods before the commands are saved in the database.
        private void m_updateCommands(CommandViewObject[] arrCommands)
        {
            // Walks the commands the definition offers and looks up the view object with the same
            // name, case-insensitively and first match only. An offered command with no view
            // object stays as it is.
            IEnumerable<GateCmd> gcs = DeviceDefinition.GetAvailableCommands();

            foreach (GateCmd gc in gcs)
            {
                CommandViewObject cvQ = Enumerable.FindIf<CommandViewObject>(arrCommands, delegate(CommandViewObject ob)
                {
                    return ob.Name.Equals(gc.Name, StringComparison.InvariantCultureIgnoreCase);
                });

                if (cvQ != null && cvQ.Enabled)
                {
                    if (gc is TemplateCmdExe)
                    {
                        // Template commands get the first step's transport split on commas, so
                        // "tcp,sms" gives ["tcp","sms"]; no steps or an empty transport passes
                        // null.
                        DeviceDefinition.RegisterCustomCommand(gc,(cvQ.Steps.Length == 0 || string.IsNullOrEmpty(cvQ.Steps[0].Transport)) ? null : cvQ.Steps[0].Transport.Split(','));
                    }
                    else
                    {
                        DeviceDefinition.RegisterCommand(gc);
                    }
                }
                else if (cvQ != null && !cvQ.Enabled)
                {
                    // Disabling picks the custom or plain unregister call by the command's runtime
                    // type, mirroring the register branch.
                    if (gc is TemplateCmdExe)
                    {
                        DeviceDefinition.UnregisterCustomCommand(gc);
                    }
                    else
                    {
                        DeviceDefinition.UnregisterCommand(gc);
                    }
                }
                else
                {
                    // Template exists in db, but not as an editable command. 
                }
            }
        }

        // All commands called "Custom command xyz" are considered to be a custom commands and the timesource 
        // of application will be used as device definition time source. 
        private void m_createCustomCommands(CommandViewObject[] arrCommands)
        {
            // This method opens its own AutoTransaction while Update's transaction is still open,
            // and commits it after the alias loop.
            using (AutoTransaction at = new AutoTransaction())
            {
                TemplateCmdWriter tcw = new TemplateCmdWriter();

                GateCmdReader gcr = new GateCmdReader();

                foreach (CommandViewObject cvQ in arrCommands)
                {
                    // Only enabled commands whose loadable type equals the full name of
                    // TemplateCmdExe, ignoring case, have their steps rewritten.
                    if (cvQ.Enabled && cvQ.LoadableType.Type.Equals(typeof(TemplateCmdExe).FullName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // when the first step is about to be updated, remove all steps
                        foreach (TemplateCommandStepViewObject step in cvQ.Steps)
                        {
                            // This loop body runs at most once, because of the break: when a
                            // command has at least one step, its stored template steps are deleted
                            // before the new steps are written. A command with no steps keeps its
                            // old ones.
                            GateCmd gc = gcr.GetByDeviceDefinitionAndName(DeviceDefinition.ID, cvQ.Name);

                            if (gc is TemplateCmdExe)
                            {
                                tcw.RemoveTemplateSteps(gc);
                            }

                            break;
                        }

                        foreach ( TemplateCommandStepViewObject step in cvQ.Steps)
                        {
                            // Each step becomes one template step bag. Its transport is split on
                            // commas, and the ack settings (regex, transport, timeout, timeout
                            // action and retry) are copied from the step.
                            TemplateCmdStepBag tcsb = (TemplateCmdStepBag)TemplateCmdStepBag.Create(cvQ.Protocol)
                                                                            .CommandName(cvQ.Name)
                                                                            .Template(step.Template)
                                                                            .Transport(step.Transport.Split(','))
                                                                            .CmdDescription(cvQ.Description)
                                                                            .StepDescription(step.Description)
                                                                            .AckRegex(step.AckRegex)
                                                                            .AckTransport(step.AckTransport)
                                                                            .AckTimeout(step.AckTimeout, step.AckTimeoutAction, step.AckTimeoutRetry);

                            tcw.UpdateTemplate(tcsb);

                            // update added custom commands
                           GateCmd gc = gcr.GetByCommandID(tcsb.CommandID);
                            
                           gc.WriteSpecial(cvQ.Special);

                           gc.WriteDescription(cvQ.Description); 

                           DeviceDefinition.RegisterCustomCommand(gc, tcsb.Transport);
                        }
                    }
                }

                // update alias commands
                foreach (CommandViewObject cvQ in arrCommands)
                {
                    GateCmd gc = gcr.GetByDeviceDefinitionAndName(DeviceDefinition.ID, cvQ.Name); // command is aliased 
                    GateCmd gc2 = gcr.GetByDeviceDefinitionAndName(DeviceDefinition.ID, cvQ.AliasCommand); // command is doing the actual work 

                    if (gc != null && gc2 != null)
                    {
                        DeviceDefinition.RegisterCommand(gc, gc2.ID); 
                    }
                }

                at.Commit();
            }
        }

        // Updates profiles...
        private void m_updateProfiles(ProfileViewObject[] arrProfiles, int iDeviceDefinitionId, bool profilesSupported)
        {
            // Loads the IDs of every stored profile for the definition; the branches below decide
            // which of them to delete.
            List<int> allSettingsProfiles = new SettingsProfileReader().GetAllIdsForDeviceDefinition(iDeviceDefinitionId).ToList();

            // When profiles are not supported, every stored profile is deleted, whatever
            // arrProfiles holds.
            if (!profilesSupported && allSettingsProfiles.ToList().Any())
            {
                // delete all existing since we do not support it anymore
                foreach (int id in allSettingsProfiles)
                {
                    SettingsProfileItem item = new SettingsProfileItem();
                    item.LoadByID(id);
                    item.Remove();
                    item.Update();
                }
            }
            else if (arrProfiles != null && arrProfiles.Length > 0 && profilesSupported)
            {
                // delete all that are found in new, they are added again below
                if (allSettingsProfiles.ToList().Any())
                {
                    foreach (int id in allSettingsProfiles)
                    {
                        SettingsProfileItem item = new SettingsProfileItem();
                        item.LoadByID(id);
                        
                        // The name comparison is exact and case-sensitive, unlike the command and
                        // field matching elsewhere in this class.
                        if (arrProfiles.Any(x => x.Name == item.Name))
                        {
                            item.Remove();
                            item.Update();
                        }
                    }
                }

                // new and updated 
                foreach (ProfileViewObject pvo in arrProfiles)
                {
                    // A profile missing a name, template or transport is skipped; the profiles
                    // after it are still saved.
                    if (string.IsNullOrEmpty(pvo.Name) || string.IsNullOrEmpty(pvo.Template) || string.IsNullOrEmpty(pvo.Transport)) continue;
                    SettingsProfileItem item;
                    SettingsProfileBag settingsProfileBag = new SettingsProfileBag();
                    settingsProfileBag.DeviceDefinitionId = iDeviceDefinitionId;
                    settingsProfileBag.Name = pvo.Name;
                    settingsProfileBag.Template = pvo.Template;
                    settingsProfileBag.Transport = pvo.Transport;
                    // Each profile is saved as a new item built from the bag, with the definition
                    // ID set on it.
                    item = new SettingsProfileItem(settingsProfileBag);
                    item.Update();
                }
            }
        }

        // Used to save the changed parameters
        class UpdateDAO : DAOBase
        {
            public UpdateDAO()
                : base(null)
            {
            }

            /// <summary>
            /// Sets save_changes_only to 1 on entries of dictionaries linked to this definition
            /// whose input field is a definition field flagged save_changes_only. It never sets the
            /// flag back to 0.
            /// </summary>
            public void UpdateSaveChangesOnly(int iDevDefID)
            {
                 base.ExecuteNonQuery("UPDATE msg_field_dictionary_entry SET save_changes_only = 1 WHERE in_msg_field_id IN (SELECT ddf.msg_field_id FROM device_def_field ddf INNER JOIN device_def_msg_field_dictionary ddmfd ON ddmfd.dev_def_id = ddf.dev_def_id WHERE ddf.save_changes_only = 1 AND ddmfd.msg_field_dict_id = msg_field_dictionary_entry.msg_field_dict_id AND ddf.dev_def_id = " + iDevDefID + ")");
            }
        }

        #endregion

        /// <summary>
        /// Thrown by Import when definitions of the same loadable type already exist. Devices holds
        /// those device definitions and DeviceDefinitionViewObject holds the parsed import; no
        /// message is passed to the base Exception.
        /// </summary>
        public class ExistingDevicesException : Exception
        {
            private IEnumerable<DeviceDefinition> devices;
            private DeviceDefinitionViewObject ddvo;

            public ExistingDevicesException(IEnumerable<DeviceDefinition> devices, DeviceDefinitionViewObject ddvo)
            {
                this.devices = devices;
                this.ddvo = ddvo;
            }

            public IEnumerable<DeviceDefinition> Devices
            {
                get { return devices; }
            }

            public DeviceDefinitionViewObject DeviceDefinitionViewObject
            {
                get { return ddvo; }
            }
        }
    }
}
