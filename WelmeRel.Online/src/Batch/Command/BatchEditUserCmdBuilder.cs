using System;
using System.Globalization;
using Privitix.Directory;
using Privitix.Nmea;
using WelmeRel.Online.Command;

namespace WelmeRel.Online.Batch.Command
{
	/// <summary>
	/// Builds the "_BatchEditUser" command: the same edits applied to many users of an
	/// application. Sentences: FRVAL ApplicationID, FRVAL UserIDs (comma separated), then one
	/// FRVAL per edit named by its key with "action:value", e.g. Accumulator=add:12. The reply
	/// carries the number of users changed.
	/// </summary>
	public class BatchEditUserCmdBuilder : FRCMD
	{
		public BatchEditUserCmdBuilder(int iApplicationID, int[] arrUserIDs, BatchCommandBag[] arrBatchCommandBags)
			: base(null, "_BatchEditUser", ParameterType.Nmea, 0, (string[])null)
		{
			AddSentence(new FRVAL("ApplicationID", iApplicationID));
			AddSentence(new FRVAL("UserIDs", string.Join(",", Array.ConvertAll(arrUserIDs, i => i.ToString(CultureInfo.InvariantCulture)))));
			foreach (BatchCommandBag bag in arrBatchCommandBags)
			{
				AddSentence(new FRVAL(bag.Key, bag.Action + ":" + Convert.ToString(bag.Value, CultureInfo.InvariantCulture)));
			}
		}

		/// <summary>
		/// The users of the current session's application.
		/// </summary>
		public BatchEditUserCmdBuilder(int[] arrUserIDs, BatchCommandBag[] arrBatchCommandBags)
			: this(Session.CurrentSession.ApplicationID, arrUserIDs, arrBatchCommandBags)
		{
		}
	}
}
