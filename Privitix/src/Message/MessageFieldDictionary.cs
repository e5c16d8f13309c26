/*
 * Holds one mapping from device message fields to WelmeRel fields for a group: entries that map an
 * input field onto an output field, scripts that produce output fields, and a single trip
 * definition. Each of the three parts is read from the DAO lazily, on first access, behind its own
 * loaded flag. Later adds and removes go to the DAO and the cached list together so the two stay
 * in step. Update saves through the base item, drops all caches so the next read reloads them, and
 * signals observers unless importing; Remove signals observers and unsubscribes them before the
 * base removal. Validate rejects output fields that are used twice, start with an underscore, or
 * combine Odometer with OdometerAcc; ClearMappedSystemVariables deletes entries and scripts that
 * break the underscore rule.
 */
using System;
using System.Collections.Generic;
using Privitix.Collections;
using Privitix.Directory;
using Privitix.Message.DAO;
using Privitix.DAO;
using Privitix.ObjectEvent;
using Privitix.Serialization;
using NLog;
using Privitix.Scripting;


namespace Privitix.Message
{
    /// <summary>
    /// A WelmeRel object used to store and retrieve mapping from a device message field to WelmeRel message field.
    /// </summary>
    [Serialize]
    public class MessageFieldDictionary : BOItem, IPublisher
    {
		/// <summary>
		/// Shared by all instances; in this class it only logs the entries and scripts that
		/// ClearMappedSystemVariables removes.
		/// </summary>
		private static Logger _nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Held by value, so Clear and assignment change this field in place, while the
        /// TripDefinition getter hands callers a copy whose changes never reach the dictionary.
        /// </summary>
        private MessageFieldDictionaryTripDefinition _TripDefinition;
        /// <summary>
        /// Cached Group, filled on the first read of the Group property and replaced by its setter.
        /// </summary>
        private Group _group = null;
        /// <summary>
        /// Meaningful only once _bIsDictionaryLoaded is true, because the first load replaces this
        /// list with a fresh one built from DAO.FieldEntryBags.
        /// </summary>
        private List<MessageFieldDictionaryEntry> _listInFieldToEntry = new List<MessageFieldDictionaryEntry>();
        private bool _bIsDictionaryLoaded = false;
        /// <summary>
        /// Same pattern as the entry list, guarded by _bIsListScriptsLoaded and filled from
        /// DAO.ScriptBags.
        /// </summary>
        private List<MessageFieldDictionaryScript> _listScripts = new List<MessageFieldDictionaryScript>();
        private bool _bIsListScriptsLoaded = false;
        private bool _bIsListTripDefinitionLoaded = false;
        /// <summary>
        /// Remove sets this to a new value and sends it with the removing signal; Update sends
        /// whatever it holds and then resets it to Guid.Empty, unless Importing is true.
        /// </summary>
        private Guid _guid = Guid.Empty;
		
        /// <summary>
        /// Construct an empty object.
        /// </summary>
        public MessageFieldDictionary()
        {
            // Binds every instance to the factory's DAO; the DAO property casts it back, and Name,
            // Description, GroupId and all three lazy loads read and write through it.
            SetDaoObject(MessageDAOFactory.GetDAOFactory().GetMessageFieldDictionaryDAO());
        }

        [Serialize]
        public virtual String Name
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

        [Serialize]
        public virtual String Description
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

        [Serialize]
        public virtual Int32 GroupId
        {
            get
            {
                return DAO.GroupId;
            }
            set
            {
                DAO.GroupId = value;
            }
        }


        [Serialize(Name="id")]
        public override Int32 ID
        {
            get
            {
                return base.ID;
            }
        }

        /// <summary>
        /// Get the Group object.
        /// </summary>
        public virtual Group Group
        {
            get
            {
                // Resolved once from GroupId through CreateBoItem and then cached, so later reads
                // make no further lookups.
                if ( _group == null )
                {
                    _group = (Group) BOItem.CreateBoItem( "groups", "group_id", GroupId );
                }

                return _group;
            }
            set
            {
                // value must not be null, since its ID is read to keep GroupId in step with the
                // cached object.
                _group = value;
                GroupId = value.ID;
            }
        }

        /// <summary>
        /// Get the field entries linked to this dictionary.
        /// </summary>
        [Serialize]
        public virtual IList<MessageFieldDictionaryEntry> FieldEntries
        {
            get
            {
                _LoadInternalDictionary();
                // Returns the cached list itself, not a copy, so adding to it directly skips the
                // DAO; AddFieldEntry and RemoveFieldEntry change both the DAO and this list.
                return _listInFieldToEntry;
            }
        }

        /// <summary>
        /// Get the Scripts linked to this dictionary.
        /// </summary>
        [Serialize]
        public virtual IList<MessageFieldDictionaryScript> Scripts
        {
            get
            {
                _LoadInternalScripts();
                return _listScripts;
            }
        }

        /// <summary>
        /// Get the TripDefinition linked to this dictionary.
        /// </summary>
        [Serialize]
        public virtual MessageFieldDictionaryTripDefinition TripDefinition
        {
            get
            {
                _LoadInternalTripDefinitions();
                // A struct, so the caller gets a copy; when the DAO has no stored definition, this
                // is the default from GetDefaultTripDefinition.
                return _TripDefinition;
            }
        }


        /// <summary>
        /// Get the entries that is linked to a certain MessageField input field.
        /// </summary>
        public virtual List<MessageFieldDictionaryEntry> ContainsKeyField(MessageField msgField)
        {
            // Matches on each entry's input field through MessageField.Equals and returns a new
            // list, which is empty when nothing matches; the anonymous method's parameter type
            // selects the entry overload of _FindAll.
            return _FindAll(delegate(MessageFieldDictionaryEntry entry) { return entry.InMessageField.Equals(msgField); });
        }

        /// <summary>
        /// Internal use: Find all dictionary entries that matches a certain criteria.
        /// </summary>
        private List<MessageFieldDictionaryEntry> _FindAll( Predicate<MessageFieldDictionaryEntry> match )
        {
            _LoadInternalDictionary();
            return _listInFieldToEntry.FindAll(match);
        }

        /// <summary>
        /// Get the scripts that is linked to a certain MessageField output field.
        /// </summary>
        public virtual List<MessageFieldDictionaryScript> ContainsKeyFieldScript(MessageField msgField)
        {
            // Matches on each script's output field; the anonymous method's parameter type selects
            // the script overload of _FindAll.
            return _FindAll(delegate(MessageFieldDictionaryScript script) { return script.OutMessageField.Equals(msgField); });
        }

        /// <summary>
        /// Internal use: Find all dictionary scripts that matches a certain criteria.
        /// </summary>
        private List<MessageFieldDictionaryScript> _FindAll( Predicate<MessageFieldDictionaryScript> match )
        {
            _LoadInternalScripts();
            return _listScripts.FindAll(match);
        }

        /// <summary>
        /// Internal use: load the dictionary
        /// </summary>
        private void _LoadInternalDictionary()
        {
            // The flag, not an empty list, marks the loaded state, so a dictionary with no stored
            // entries is read from the DAO once, until Update resets the flag.
            if ( _bIsDictionaryLoaded == false )
            {
                // Load dictionary and all field entries
                _listInFieldToEntry = new List<MessageFieldDictionaryEntry>(DAO.FieldEntryBags);

                _bIsDictionaryLoaded = true;
            }
        }

        /// <summary>
        /// Internal use: load the scripts
        /// </summary>
        private void _LoadInternalScripts()
        {
            if (_bIsListScriptsLoaded == false)
            {
                // Load all dictionary scripts
                _listScripts = new List<MessageFieldDictionaryScript>(DAO.ScriptBags);
                _bIsListScriptsLoaded = true;
            }
        }

        /// <summary>
        /// Internal use: load the TripDefinitions
        /// </summary>
        private void _LoadInternalTripDefinitions()
        {
            if ( _bIsListTripDefinitionLoaded == false )
            {
                // Load the TripDefition, fall back to the default one
                try
                {
                    // A NotFoundException from the DAO means no trip definition is stored, and the
                    // default with IDs of -1 is used instead, so its IsNullOrEmpty is true.
                    _TripDefinition = DAO.TripDefinitionsBags;
                }
                catch ( NotFoundException )
                {
                    _TripDefinition = MessageFieldDictionaryTripDefinition.GetDefaultTripDefinition();
                }

                // Set after either branch, so a missing definition is not queried again on the
                // next read.
                _bIsListTripDefinitionLoaded = true;
            }
        }

        protected MessageFieldDictionaryDAOSQL DAO
        {
            get
            {
                // Throws InvalidCastException if DaoBaseObject holds another DAO type; the
                // constructor sets the matching one.
                return (MessageFieldDictionaryDAOSQL)DaoBaseObject;
            }
        }

        public override void Update()
        {
            // Read before base.Update runs, so the signal reports whether the dictionary was new
            // before this save.
            bool bIsNewDictionary = IsNew;

            // Clearing the caches and resetting the flags makes the next read of FieldEntries,
            // Scripts or TripDefinition reload from the DAO; the struct field is reset in place to
            // its default values.
            _listInFieldToEntry.Clear();
            _listScripts.Clear();
            _TripDefinition.Clear();

            _bIsDictionaryLoaded = false;
            _bIsListScriptsLoaded = false;
            _bIsListTripDefinitionLoaded = false;
            base.Update();

            if ( Importing == false )
            {
                // Notify observers for update done
                ObjectEventManager publisher = new ObjectEventManager();
                // Observers receive the guid left by a preceding Remove, or Guid.Empty, and
                // whether this save was for a new dictionary; the guid is then reset so a later
                // update does not send it again.
                publisher.Signal( this, OBJECT_EVENT_OPERATION_UPDATE, new object[] { _guid, bIsNewDictionary } );
                _guid = Guid.Empty;
            }
        }

        public override void Remove()
        {
            // Fresh identifier for this removal; it is sent with the removing signal and stays in
            // _guid for a later Update to send.
            _guid = Guid.NewGuid();

            // Notify observers that object is going to die
            ObjectEventManager publisher = new ObjectEventManager();
            publisher.Signal( this, OBJECT_EVENT_OPERATION_REMOVING, _guid );
            // Observers are signalled before base.Remove runs, while the object is still intact,
            // and are then unsubscribed from it.
            publisher.UnsubscribeAll( this );

            base.Remove();
        }


        public override String ToString()
        {
            return String.Format( "Name = {0} Linked to Group.ID = {1}", Name, GroupId );
        }

        public virtual MessageFieldDictionaryEntry NewFieldEntry( MessageField fieldIn, MessageField fieldOut, bool bSaveChangesOnly)
        {
            // Builds an unsaved entry with ID 0, multiplicator "1.0" and constant 0, so Calculate
            // returns a numeric input as a double of the same value (x * 1.0 + 0); enabled and
            // save-with-position are set true. Nothing is stored until the entry is passed to
            // AddFieldEntry.
            return new MessageFieldDictionaryEntry( 0, ID, fieldIn, fieldOut, "1.0", 0, true, true, bSaveChangesOnly );
        }

        public virtual MessageFieldDictionaryEntry NewFieldEntry( MessageField fieldIn, MessageField fieldOut, String strMultiplicator, Double dblConstant, bool bSaveChangesOnly)
        {
            // Same as above with the caller's multiplicator, which may be a plain number or an
            // interval formula that MessageFieldDictionaryEntry.CalculateFormula evaluates.
            return new MessageFieldDictionaryEntry( 0, ID, fieldIn, fieldOut, strMultiplicator, dblConstant, true, true, bSaveChangesOnly );
        }

        public virtual MessageFieldDictionaryScript NewScript(MessageField fieldOut, String strScript)
        {
            // Uses this dictionary's ID and Name; the script's ID is 0, and nothing is stored
            // until it is passed to AddScript.
            return new MessageFieldDictionaryScript(0, ID, Name, fieldOut, strScript);
        }

        public virtual MessageFieldDictionaryTripDefinition NewTripDefinition(MessageField? fieldOut, TripDefinitionType type, bool bExtendedIdle, int minIdleTime)
        {
            // fieldOut may be null, which IsNullOrEmpty accepts only for the GpsMovement type.
            return new MessageFieldDictionaryTripDefinition(0, ID, fieldOut, type, bExtendedIdle, minIdleTime);
        }

        public virtual void ClearFieldEntries()
        {
            // Loading first sets the flag, so the cleared list counts as loaded instead of being
            // refilled by a later lazy load.
            _LoadInternalDictionary();
            DAO.ClearFieldEntries();
            _listInFieldToEntry.Clear();
        }

        internal virtual void RemoveFieldEntry(int iEntryID)
        {
            // RemoveAll drops every cached entry with that ID. Entries built by NewFieldEntry keep
            // ID 0 in this list, since the struct has no ID setter and the DAO receives a copy, so
            // an iEntryID of 0 matches all of them.
            _LoadInternalDictionary();
            DAO.RemoveFieldEntry(iEntryID);
            _listInFieldToEntry.RemoveAll(delegate(MessageFieldDictionaryEntry entry) { return entry.ID == iEntryID; });
        }

        public virtual void ClearScripts()
        {
            _LoadInternalScripts();
            DAO.ClearScripts();
            _listScripts.Clear();
        }

        internal virtual void RemoveScript(int iScriptID)
        {
            // As with entries, scripts added here keep ID 0 in this list, because the DAO receives
            // a copy of the struct and cannot change the cached one.
            _LoadInternalScripts();
            DAO.RemoveScript(iScriptID);
            _listScripts.RemoveAll(delegate(MessageFieldDictionaryScript s) { return s.ID == iScriptID; });
        }

        public virtual void ClearTripDefinitions()
        {
            _LoadInternalTripDefinitions();
            DAO.ClearTripDefinitions();
            // Resets the held struct in place to the same values that GetDefaultTripDefinition
            // returns.
            _TripDefinition.Clear();
        }
		
		public bool ClearMappedSystemVariables()
		{
			bool bIsDirty = false;
			
            // Iterates over a copy because RemoveFieldEntry removes from the cached list, and
            // changing a List<T> during its own foreach throws.
            foreach (MessageFieldDictionaryEntry entry in new List<MessageFieldDictionaryEntry>(this.FieldEntries))
            {
                // A leading underscore marks a system variable, the same rule that
                // _AssertNotSystemField applies in Validate; each removal goes straight to the
                // DAO.
                if (entry.OutMessageField.Name != null && entry.OutMessageField.Name.StartsWith("_") )
				{
					_nlog.Error( "Fixing device mapper (ID: {0}, Name: {1}) that uses system variable in entry ({2})", ID, Name != null ? Name : "", entry );
					RemoveFieldEntry(entry.ID);
					bIsDirty = true;
				}
            }
			
            // A copy again, because RemoveScript removes from the cached script list.
            foreach (MessageFieldDictionaryScript script in new List<MessageFieldDictionaryScript>(this.Scripts))
            {
                if (script.OutMessageField.Name != null && script.OutMessageField.Name.StartsWith("_") )
				{
					_nlog.Error( "Fixing device mapper (ID: {0}, Name: {1}) that uses system variable in script output ({2})", ID, Name != null ? Name : "", script );
					RemoveScript(script.ID);
					bIsDirty = true;
				}
            }
			
			// True when at least one entry or script was removed.
			return bIsDirty;
		}
		
        public virtual void AddFieldEntry(String strDeviceNamespace, String strDeviceField, String strWelmeRelField, String strMultiplicator, Double dblConstant, bool bSaveChangesOnly)
        {
            MessageFieldReader msgFieldReader = MessageFieldReader.GetReader();

            // A null multiplicator becomes "1.0", the identity factor for Calculate.
            if (strMultiplicator == null)
                strMultiplicator = "1.0";
            // The device field is looked up in the caller's namespace; if it is unknown,
            // NotFoundException is thrown before the output field is looked up.
            MessageField? msgDeviceMessageField = msgFieldReader.FindMessageField(strDeviceField, strDeviceNamespace);
            if (msgDeviceMessageField == null)
            {
                throw new NotFoundException(String.Format("IN MessageField {0}.{1} not found", strDeviceNamespace, strDeviceField));
            }

            // Output fields must always come from the "WelmeRel" namespace; an unknown name throws
            // NotFoundException before anything is stored.
            MessageField? msgWelmeRelMessageField = msgFieldReader.FindMessageField(strWelmeRelField, "WelmeRel");
            if (msgWelmeRelMessageField == null)
            {
                throw new NotFoundException(String.Format("OUT MessageField WelmeRel.{0} not found", strWelmeRelField));
            }

            // Both lookups returned a field, so .Value unwraps the nullable results.
            AddFieldEntry(NewFieldEntry(msgDeviceMessageField.Value, msgWelmeRelMessageField.Value, strMultiplicator, dblConstant, bSaveChangesOnly));
        }

        public virtual void AddScript(String strWelmeRelField, String strScript)
        {
            MessageFieldReader msgFieldReader = MessageFieldReader.GetReader();
            
            MessageField? msgWelmeRelMessageField = msgFieldReader.FindMessageField(strWelmeRelField, "WelmeRel");
            if (msgWelmeRelMessageField == null)
            {
                throw new NotFoundException(String.Format("OUT MessageField WelmeRel.{0} not found", strWelmeRelField));
            }

           // The script text is stored as given, without being parsed or checked.
           AddScript(NewScript(msgWelmeRelMessageField.Value, strScript));
        }


        public virtual void AddFieldEntry(MessageFieldDictionaryEntry entry)
        {
            // Loading first means the appended entry goes into a list that a later lazy load will
            // not replace. Duplicates are not checked here; Validate reports them.
            _LoadInternalDictionary();
            DAO.AddFieldEntry(entry);
            _listInFieldToEntry.Add(entry);
        }

        public virtual void AddScript(MessageFieldDictionaryScript script)
        {
            _LoadInternalScripts();
            DAO.AddScript(script);
            _listScripts.Add(script);
        }

        public virtual void AddTripDefinition(MessageFieldDictionaryTripDefinition trip)
        {
            _LoadInternalTripDefinitions();
            DAO.AddTripDefinition(trip);
            // Only one trip definition is held, so this replaces the current one in the cache.
            _TripDefinition = trip;
        }

        /// <summary>
        /// Validate the mapping.
        /// </summary>
        /// <exception cref="InvalidOperationException">Validation failed.</exception>
        public void Validate()
        {
            // Verify the field entries
            List<MessageField> outputs = new List<MessageField>(Privitix.Collections.Enumerable.ConvertAll<MessageFieldDictionaryEntry, MessageField>(FieldEntries, entry => entry.OutMessageField));

            // Duplicates are checked first, so an output field mapped twice is reported with that
            // message even if it is also an odometer or a system field.
            _AssertCannotUseSameFieldMultipleTimes(outputs, "Same output field cannot be mapped multiple times ({0}).");
            _AssertNotSystemField(outputs, "Cannot use system variable ({0}).");
            _AssertUsingOneOdometer(outputs, "Cannot have both Odometer and OdometerAcc mapped at the same time.");

            // Verify the scripts
            outputs = new List<MessageField>(Privitix.Collections.Enumerable.ConvertAll<MessageFieldDictionaryScript, MessageField>(Scripts, script => script.OutMessageField));

            // Scripts are checked as a separate list, so a field that is used once by an entry and
            // once by a script passes every check.
            _AssertCannotUseSameFieldMultipleTimes(outputs, "Same output field cannot be used multiple times as script output ({0}).");
            _AssertNotSystemField(outputs, "Cannot use system variable as script output ({0}).");
            _AssertUsingOneOdometer(outputs, "Cannot use both Odometer and OdometerAcc as script output.");
        }

        /// <summary>
        /// Assert not using system field in output
        /// </summary>
        private void _AssertNotSystemField(IEnumerable<MessageField> fields, String errorMessage)
        {
            foreach (MessageField field in fields)
            {
                // Any output whose name starts with "_" fails, e.g. "_Speed".
                if (field.Name.StartsWith("_"))
                    throw new InvalidOperationException(String.Format(errorMessage, field.Name));
            }
        }

        /// <summary>
        /// Assert not using odometer more than once in output
        /// </summary>
        private void _AssertUsingOneOdometer(IEnumerable<MessageField> fields, String errorMessage)
        {
            MessageField? odometerUsed = null;

            foreach (MessageField field in fields)
            {
                // The match ignores case, so "odometer" and "ODOMETERACC" count too; the second
                // odometer-type field found throws, e.g. the outputs Odometer then OdometerAcc.
                if (string.Compare(field.Name, "Odometer", StringComparison.InvariantCultureIgnoreCase) == 0
                     || string.Compare(field.Name, "OdometerAcc", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (odometerUsed == null)
                    {
                        odometerUsed = field;
                    }
                    else
                    {
                        throw new InvalidOperationException(errorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Assert not using same output in multiple entries or scripts.
        /// </summary>
        private void _AssertCannotUseSameFieldMultipleTimes(IEnumerable<MessageField> fields, String errorMessage)
        {
            List<int> existingFieldIDs = new List<int>();
            foreach (MessageField field in fields)
            {
                // Compares by field ID, not by name; the message shows the name of the second
                // field that has the repeated ID.
                if (existingFieldIDs.Contains(field.ID))
                    throw new InvalidOperationException(String.Format(errorMessage, field.Name));
                else
                    existingFieldIDs.Add(field.ID);
            }
        }
    }
}
