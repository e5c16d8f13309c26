/*
 * Serializable placeholder for a single fixed channel: ID is always 0, Name always "SOS" and
 * Description always empty, and none of them can be set.
 */
using System;
using WelmeRel.Online.Message;

using Privitix;
using Privitix.Serialization;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Event {
	[Obsolete("Removed. This is just a NOP implementation to not break third party code")]
	[SerializeAttribute]
    public class EventChannel
    {
	    /// <summary>
	    /// Serialized under the key "id".
	    /// </summary>
	    [Serialize("id")]
	    public int ID { get { return 0; }}
	    
	    [Serialize]
	    public string Name
	      { get { return "SOS"; } }
	    
	    [Serialize]
	    public string Description
	      { get { return string.Empty; } }
    }
}
