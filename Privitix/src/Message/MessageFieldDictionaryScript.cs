using System;
using System.Collections.Generic;
using Privitix.Collections;
using Privitix.Scripting;
using Privitix.Serialization;

namespace Privitix.Message
{
	/// <summary>
	/// A script object
	/// </summary>
	[Serialize]
	public struct MessageFieldDictionaryScript : IScriptContainer
	{
		private Int32 m_iDictionaryScriptId;
		private Int32 m_iDictionaryId;
		private String m_strDictionaryName;
		private MessageField m_OutField;
		private String m_strScript;
		private String m_strFriendlyName;

		internal MessageFieldDictionaryScript(
			Int32 iDictionaryScriptId,
			Int32 iDictionaryId,
			String strDictionaryName,
			MessageField outField,
			String strScript
			)
		{
			m_iDictionaryScriptId = iDictionaryScriptId;
			m_iDictionaryId = iDictionaryId;
			m_strDictionaryName = strDictionaryName;	
			m_OutField = outField;
			m_strScript = strScript;
			// The friendly name is fixed at construction from the dictionary name, the dictionary
			// ID and the output field name, so it does not follow later renames.
			m_strFriendlyName = String.Format("{0}(ID={1}).{2}", strDictionaryName, iDictionaryId, outField.Name);;
		}

		/// <summary>
		/// The script ID parameter is accepted but not stored.
		/// </summary>
		internal MessageFieldDictionaryScript(
			Int32 iDictionaryScriptId,
			Int32 iDictionaryId,
			String strDictionaryName,
			MessageField outField,
			String strScript,
			Int32 iScriptID
			)
		{
			m_iDictionaryScriptId = iDictionaryScriptId;
			m_iDictionaryId = iDictionaryId;
			m_strDictionaryName = strDictionaryName;
			m_OutField = outField;
			m_strScript = strScript;
			m_strFriendlyName = String.Format("{0}(ID={1}).{2}", strDictionaryName, iDictionaryId, outField.Name); ;
		}

		[Serialize]
		public MessageField OutMessageField
		{
			get
			{
				return m_OutField;
			}
		}

		[Serialize]
		public Int32 DictionaryId
		{
			get
			{
				return m_iDictionaryId;
			}
		}

		/// <summary>
		/// Return the identification number of the script.
		/// </summary>
		[Serialize("id")]
		public Int32 ID
		{
			get
			{
				return m_iDictionaryScriptId;
			}
			set
			{
				m_iDictionaryScriptId = value;
			}
		}

		[Serialize]
		public String DictionaryName
		{
			get
			{
				return m_strDictionaryName;
			}
		}

		[Serialize]
		public String Script
		{
			get
			{
				return m_strScript;
			}
			set
			{
				// Scripts cannot be changed in place; a new script must be added instead.
				throw new NotSupportedException();
			}
		}

        /// <summary>
        /// Get the key to a script context editor.
        /// </summary>
        public KeyValuePair<ScriptType, Int32> ScriptEditorContextKey
        {
            get
            {
                // ScriptType.Field + Dictionary ID + OutField ID is unique.
                int iKey = ((DictionaryId + OutMessageField.ID) * (DictionaryId + OutMessageField.ID + 1) / 2) + OutMessageField.ID;
                return new KeyValuePair<ScriptType, int>(ScriptType.Field, iKey);
            }
        }

        [Serialize]
		public Type OutputType
		{
			get
			{
				return m_OutField.FieldType;
			}
		}

        /// <summary>
        /// A friendly name.
        /// </summary>
		public string FriendlyName
		{
			get
			{
				return m_strFriendlyName;
			}
		}
		
		/// <summary>
		/// Equal if OUT fields and dictionaries are equal
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		override public bool Equals(object obj)
		{
			MessageFieldDictionaryScript script = (MessageFieldDictionaryScript)obj;
			return script.OutMessageField.ID == this.OutMessageField.ID && script.DictionaryId == this.DictionaryId;
		}
		
		/// <summary>
		/// Create a GetHashCode for script based on it's output message field and it's dictionary ID.
		/// </summary>
		/// <returns></returns>
		override public int GetHashCode()
		{
			// The hash follows the same two values as Equals, so equal scripts always hash alike.
			String strHashCode = OutMessageField.ID.ToString() + ":" + DictionaryId.ToString();
			return strHashCode.GetHashCode();
		}

		/// <summary>
		/// String representation of the script.
		/// </summary>
		/// <returns>A string containing a representation of the Script object for debugging purpose.</returns>
		override public String ToString()
		{
			return String.Format("Out: {0}, Script: {1}", OutMessageField, Script != null ? Script : "");
		}
	}
}
