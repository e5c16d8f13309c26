/*
 * Builds a _CloseEvent command that goes over TCP to the "_BATCHCMDDEVICE" device owned by the
 * batch-command user, under the given application. It carries one EventID sentence for each event
 * ID.
 */
using System;
using Privitix.Nmea;
using Privitix.Directory;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Event.Command
{
	public class CloseEventCmdBuilder : Privitix.Nmea.FRCMD
	{
		/// <summary>
		/// Passes a null array to the main constructor, so the command it builds carries no EventID
		/// sentences.
		/// </summary>
		[Obsolete("Deprecated in GGS 4.0.")]
		public CloseEventCmdBuilder(int iApplicationID, int iViewID) : this(iApplicationID, null)
		{}

		/// <summary>
		/// Routed through the batch-command device owned by the batch user. A null array builds a
		/// command with no events.
		/// </summary>
		public CloseEventCmdBuilder(int iApplicationID, long[] arrEventIDs) : base(null, "_CloseEvent", ParameterType.Nmea, 0, null)
		{
			GateUser gateUser = new GateUser();
			gateUser.LoadByUsername(Privitix.Directory.User.BATCHCMD_USERNAME);

			WelmeRel.Online.Directory.Device deviceCommandDevice = new WelmeRel.Online.Directory.Device();
			// The device is looked up by name and owner, so the batch user must be loaded first.
			// Its ID then becomes the route target.
			deviceCommandDevice.LoadByNameAndOwner("_BATCHCMDDEVICE", gateUser);
			this.SetRoute(new ROUTE("device", deviceCommandDevice.ID.ToString(), "tcp", iApplicationID));

			if (arrEventIDs != null)
			{
				foreach (long iEventID in arrEventIDs)
				{
					this.AddSentence(new FRVAL("EventID", iEventID.ToString()));
				}
			}

		}
	}
}
