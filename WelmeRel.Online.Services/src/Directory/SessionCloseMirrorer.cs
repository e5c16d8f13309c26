/*
 * Sends session IDs out through an RPCMirrorer built in the constructor as a "close" change, and
 * handles incoming mirrored changes by turning their ID list back into longs and closing those
 * sessions locally. TriggerCloseSessions writes the "operation" and "SessionIDList" arguments that
 * HasMutated reads.
 */
namespace WelmeRel.Online.Services.Directory 
{
	using System.Collections.Generic;
	using System;
	using Privitix;
	using Privitix.Directory;



	/// <summary>
	/// Mirrors changes in directory that affect session/sessions.
	/// </summary>
	public class SessionCloseMirrorer : IMirrored
	{
		public SessionCloseMirrorer()
		{
			_mirrorer = new RPCMirrorer(this);
			EnableMirroring = true;
		}



		public bool EnableMirroring { get; set; }



		private Mirrorer _mirrorer;
		public Mirrorer Mirrorer
		{
			get { return _mirrorer; }
			set { _mirrorer = value; }
		}



		public void TriggerCloseSessions(List<long> lstSessionID)
		{
			this.Mirrorer
					.PropagateChanges(new MirroredMutatedArgument(this)
							.AddArgument("operation", "close")
							.AddArgument("SessionIDList", lstSessionID.ToArray()));
		}




		#region IMirrored interface

		public void HasMutated(MirroredMutatedArgument change)
		{
			// Changes with any other operation are ignored.
			if (change.GetArgument<string>("operation") == "close")
			{
				object[] arrIDs = change.GetArgument<object[]>("SessionIDList");
				List<long> lstIDs = new List<long>();
				// Each element is cast to string before parsing, so a non-string element throws
				// InvalidCastException.
				foreach(object ID in arrIDs) { lstIDs.Add(Int64.Parse((string)ID)); }

				AuthenticationManager.CloseSessions(lstIDs);
			}
			
		}

		#endregion 

	}
}
