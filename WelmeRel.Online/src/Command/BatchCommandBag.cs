using System;
using System.Linq;
using Privitix.Serialization;
using Privitix.Web;

namespace WelmeRel.Online.Command
{
	/// <summary>
	/// Used when a batch command has been sent down from the server.
	/// This bag signifies operation type, the key and value to use.
	/// </summary>
	[Privitix.Serialization.Serialize()]
	public class BatchCommandBag : ViewBag
	{		
		public BatchCommandBag(string strKey, string strAction, object value)
		{
			Key = strKey;
			Action = strAction;
			Value = value;
		}
		public BatchCommandBag()
		{
		}

		
		/// <summary>
		/// The serialized names key, action and value stay fixed even if these properties are
		/// renamed.
		/// </summary>
		[Serialize("key")]
		public string Key { get; set; }

		[Serialize("action")]
		public string Action { get; set;}

		[Serialize("value")]
		public object Value { get; set; }

	}
}
