/*
 * Serializable log record with EventLogID fixed at 0; the modifying user's id is read through
 * ModifiedByUser.
 */
using System;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;

namespace WelmeRel.Online.Event
{
	[SerializeAttribute("rec")]
	[System.Obsolete("Mockup to keep backward compatibility")]
	public class GateEventLogRecordMock
	{

	    [SerializeAttribute("eventLogId")]
		public int EventLogID { get { return 0; } }

		[SerializeAttribute("modifiedByUserId")]
		public int ModifiedByUserID { get { return ModifiedByUser.Id; } }
	       
		[SerializeAttribute]
		public GateUserBag ModifiedByUser {get; set;}

		[SerializeAttribute("utc")]
		public DateTime UTC {get; set;} 

		[SerializeAttribute]
		public EventState State {get; set;}
	}
}
