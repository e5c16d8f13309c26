/*
 * Serializable placeholder for an event state that keeps only the name it is given.
 */
using System;

using Privitix;
using Privitix.Serialization;

using WelmeRel.Online.Event.DAO;

namespace WelmeRel.Online.Event
{
	[Obsolete("Removed. This is just a NOP implementation to not break third party code")]
	[SerializeAttribute]
	public class EventState 
	{
	    public EventState(string name)
	    {
	        // ID starts at 0, and Description stays null until set.
	        ID = 0;
	        Name = name;
	    }
	    
	    /// <summary>
	    /// Serialized under the key "id".
	    /// </summary>
	    [SerializeAttribute("id")]
	    public int ID {get; set;}
	    
	    [SerializeAttribute]
	    public string Name {get; set;}
	    
	    [SerializeAttribute]
	    public string Description {get; set;}
	}
	
}
