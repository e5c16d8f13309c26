/*
 * Makes a user's gate message records writable from scripts. set() accepts only keys known as
 * message fields in the default namespace. It writes the value into the Records dictionary and
 * remembers the key as modified. The editable message exposable reads both WrappedRecords and
 * IsModified when routing. toJSON writes the current records as one flat object.
 */
using WelmeRel.Online.Message;
using System.Collections.Generic;
using Jint.Native;
using Privitix.Message;


namespace WelmeRel.Online.Scripting
{
    public class EditableGateMessageRecordsExposable : GateMessageRecordsExposable
    {
		private IGlobal _global;        
		private Dictionary<string, bool> _dicModifiedKeys = new Dictionary<string, bool>();

        /// <summary>
        /// Reports keys to the base class as case-sensitive.
        /// </summary>
        protected override bool IsCaseSensitive
        {
            get { return true; }
        }

        public EditableGateMessageRecordsExposable(IGlobal global, IEnumerable<GateMessageRecord> records)
            : base(records)
        {
            _global = global;
        }

        /// <summary>
        /// True only for keys passed to set() on this instance; records loaded at construction
        /// count as unmodified.
        /// </summary>
        internal bool IsModified(string strKey)
        {
            return _dicModifiedKeys.ContainsKey(strKey);
        }

        internal Dictionary<string, object> WrappedRecords
        {
            get { return Records; }
        }

        /// <summary>
        /// Set a variable value
        /// </summary>
        [EditorDescription("Set a variable value")]
        public void set(string key, object value)
        {
            // An unknown key throws before anything is written, so neither Records nor the
            // modified set changes.
            if (!MessageFieldReader.GetReader().FindMessageField(key, MessageNamespace.GetDefaultNamespace()).HasValue)
                throw new ScriptingException("Variable '" + key + "' not found.");
                
            Records[key] = value;
			// Setting the same key twice keeps a single entry, and the flag is never cleared.
			_dicModifiedKeys[key] = true;
        }

        /// <summary>
        /// JSON representation of currently set field values
        /// </summary>
        [EditorDescription("JSON representation of currently set field values")]
        public override string toJSON()
        {            
            // Serializes the Records dictionary directly instead of reflecting over properties.
            // Each key becomes a member, and its value is exported by Jint's converter.
            using (System.IO.StringWriter sw = new System.IO.StringWriter())
            using (Jayrock.Json.JsonWriter writer = new Jint.Json.JintJsonWriter(sw))
            {
                writer.WriteStartObject();

                foreach (KeyValuePair<string, object> keyValue in Records)
                {                    
                    writer.WriteMember(keyValue.Key);
                    Jint.Json.JsonConverter.ExportValue(keyValue.Value, writer, new List<object>());
                }

                writer.WriteEndObject();
                return writer.ToString();
            }
        }
    }
}
