using System;
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.Diagnostics
{
	/// <summary>
	/// A delivery of a job's result to a user.
	/// </summary>
	[Serialize]
	public class DeliveryInfo
	{
		[Serialize("userId")]
		public int UserID { get; set; }

		[Serialize]
		public string UserName { get; set; }

		[Serialize]
		public string Email { get; set; }

		[Serialize]
		public DateTime TimeDelivered { get; set; }

		[Serialize]
		public string Status { get; set; }
	}
}
