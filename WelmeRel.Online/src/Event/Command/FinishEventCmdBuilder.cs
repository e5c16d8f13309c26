/*
 * Builds a _FinishEvent command with one UserID value and one EventRuleID value for each given
 * rule ID, routed to the command device.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Privitix.Directory;

namespace WelmeRel.Online.Event.Command
{
	public class FinishEventCmdBuilder : FRCMD
	{
		#region Construction/Destruction
		public FinishEventCmdBuilder(int iUserID, IEnumerable<int> lstEventRuleID) : base(null, "_FinishEvent", ParameterType.Nmea, 0, null)
		{
			this.SetRoute();
			this.AddSentence(new FRVAL("UserID", iUserID));
			foreach (int i in lstEventRuleID)
			{
				this.AddSentence(new FRVAL("EventRuleID", i));
			}
		}
		#endregion

		#region Override Methods
		/// <summary>
		/// Looks up the _CMDDEVICE device owned by the command user and routes the command over tcp
		/// to that device's ID.
		/// </summary>
		protected void SetRoute()
		{
			GateUser gateUser = new GateUser();
			gateUser.LoadByUsername(User.CMD_USERNAME);

			WelmeRel.Online.Directory.Device deviceCmdDevice = new WelmeRel.Online.Directory.Device();
			deviceCmdDevice.LoadByNameAndOwner("_CMDDEVICE", gateUser);
			this.SetRoute(new ROUTE("device", deviceCmdDevice.ID.ToString(), "tcp"));
		}
		#endregion

	}
}
