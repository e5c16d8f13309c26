/*
 * Builds a name-to-value lookup from gate message records and lets scripts read a value by name,
 * with a fallback default. Only records whose field is in the default message namespace are kept.
 * A lookup first tries an exact key. Then, unless a subclass overrides IsCaseSensitive to return
 * true, it scans every entry with a case-insensitive compare. toJSON returns null.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// Case-insensitive dictionary of current variable values
	/// </summary>
	[TopEditorObject("fields")]
	[EditorDescription("Case-insensitive dictionary of current variable values")]
	public class GateMessageRecordsExposable : Exposable
    {
		/// <summary>
		/// A subclass that returns true here turns off the case-insensitive scan in get, so only
		/// exact keys match.
		/// </summary>
		protected virtual bool IsCaseSensitive
		{
			get { return false; }
		}

		/// <summary>
		/// The dictionary uses the default ordinal, case-sensitive comparer, so case-insensitive
		/// matching needs the scan in get. The 32 is only an initial capacity.
		/// </summary>
		protected Dictionary<string, object> Records = new Dictionary<string, object>( 32);
        
		public GateMessageRecordsExposable(IEnumerable<GateMessageRecord> records)
		{
			if (records != null)
			{
				// Fetched once before the loop and compared against each record's field namespace.
				int iGgsMessageServiceID = MessageNamespace.GetDefaultNamespace().ID;
				foreach (GateMessageRecord gmr in records)
				{
					if (gmr.Field.NamespaceId == iGgsMessageServiceID)
					{
						// Indexer assignment means a later record with the same name replaces an
						// earlier one. A null sequence leaves the dictionary empty.
						Records[gmr.Field.Name] = gmr.RecordData.Data;
					}
				}
			}
		}

        /// <summary>
        /// Gets the value of a variabel.
        /// </summary>
        [EditorDescription("Returns current value of variable specified by strName.\r\nIf value does not exist, returns specified defaultValue." )]
        public object get( string strName, object defaultValue )
		{
			if (strName == null)
				throw new ArgumentNullException("Parameter cannot be null.");
			
			object result;
            // Exact-case match, checked first because it needs no scan.
            if(Records.TryGetValue(strName, out result))
                return result;

            if(!IsCaseSensitive)
            {
                // Linear scan. If stored keys differ only by case, such as "Speed" and "speed", a
                // request for "SPEED" returns whichever key the dictionary enumerates first.
                foreach( KeyValuePair< string, object > kvp in Records)
                {
                    if( string.Compare(kvp.Key, strName, !IsCaseSensitive) == 0)
                        return kvp.Value;
                }
            }

            // Returned when nothing matches, including when the caller passes null as the default.
            return defaultValue;
        }


		[HiddenFromEditor]
		public override string toJSON()
		{
			return null;
		}

    }
}
