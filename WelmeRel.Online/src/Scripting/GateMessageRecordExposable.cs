/*
 * Wraps one gate message record and a timestamp so a script can read the variable's field name,
 * raw data value, data type name, unit name and time. Every property reads the wrapped record
 * again on each access and does not cache it. The constructor rejects a null record or global, so
 * the getters can dereference both without checks. The global is used only to build the script
 * Date returned by utc.
 */
using System;

using Jint.Native;
using Jint.Runtime.Environments;

using Privitix.Message;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// Represetation of a device variable.
	/// </summary>
	[EditorDescription("Represetation of a device variable.")]
    public class GateMessageRecordExposable : Exposable
    {
        private readonly GateMessageRecord m_gmr;
		private readonly DateTime m_dtUtc;
		private readonly IGlobal m_global;

		/// <summary>
		/// The record and global must be non-null; the timestamp is stored as given and is not
		/// converted.
		/// </summary>
		public GateMessageRecordExposable(GateMessageRecord gmr, DateTime dtUtc, IGlobal global)
        {
			if(global == null)
				throw new ArgumentNullException("global");
			if (gmr == null)
				throw new ArgumentNullException("gmr");
			
			m_gmr = gmr;
			m_dtUtc = dtUtc;
			m_global = global;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        [EditorDescription("Name of the variable")]
        public string name
        {
            get
            {
                return m_gmr.Field.Name;
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        [EditorDescription("Value of the variable")]
        public object value
        {
            get
            {
                // Returns the record's data object as it is, without any conversion to a script
                // type.
                return m_gmr.RecordData.Data;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        [EditorDescription("Type of the variable")]
        public string type
        {
            get
            {
                // Returns the name of the data's type object, not a value formatted for display.
                return m_gmr.RecordData.DataType.Name;
            }
        }


        [EditorDescription("Unit of the variable")]
        public string unit
        {
            get
            {
                return m_gmr.Field.UnitName;
            }
        }

		[EditorDescription("Timestamp in UTC")]
		public JsDate utc
		{
			// Builds a Date from the stored timestamp on every read. Unlike TrackPointExposable,
			// it does not call ToUniversalTime, so the caller must pass a value that is already
			// UTC.
			get { return m_global.DateClass.New(m_dtUtc);  }
		}
    }
}
