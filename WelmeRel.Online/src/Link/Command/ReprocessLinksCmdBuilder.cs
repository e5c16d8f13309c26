/*
 * Builds the _ReprocessLinks command, routed over tcp to the system user's command device, with
 * the application, namespace, period and user ids as FRVAL sentences for ReprocessLinksCmdExe.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Directory;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Link.Command
{
	/// <summary> Builder for the _ReprocessLinks-command. </summary>
	public class ReprocessLinksCmdBuilder : FRCMD
	{

		/// <summary> Constructor. </summary>
		public ReprocessLinksCmdBuilder(int iApplicationID, int iNamespaceID, DateTime dtFrom, DateTime dtTo, List<int> lstUserIDs)
			: base(null, "_ReprocessLinks", ParameterType.Nmea, 0)
		{
			// obtain any cmd-device for the system-user
			GateUser user = new GateUser();
			// The device is looked up by name under this user, so the user must load first.
			user.LoadByUsername(User.CMD_USERNAME);

			WelmeRel.Online.Directory.Device device = new WelmeRel.Online.Directory.Device();
			device.LoadByNameAndOwner("_CMDDEVICE", user);

			SetRoute(new ROUTE("device", device.ID.ToString(), "tcp"));
            
			AddSentence(new FRVAL("ApplicationID", iApplicationID));
			AddSentence(new FRVAL("NamespaceID", iNamespaceID));
			AddSentence(new FRVAL("From", dtFrom.Ticks.ToString()));
			AddSentence(new FRVAL("To", dtTo.Ticks.ToString()));
			
			// If the list is empty, no UserID is sent and the executor's re-evaluation loop has no
			// user to run.
			foreach (int iUserID in lstUserIDs)
			{
				AddSentence(new FRVAL("UserID", iUserID));
			}
		}
	}
}
