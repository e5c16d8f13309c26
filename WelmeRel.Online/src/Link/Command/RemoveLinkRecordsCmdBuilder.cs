/*
 * Builds the _RemoveLinkRecords command as a series of named FRVAL sentences;
 * RemoveLinkRecordsCmdExe reads them back by name and on Commit passes them to
 * QueuedLinkRecordWriter.RemoveRecords.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Link.Command
{
	/// <summary> Builder for the _RemoveLinkRecords-command. </summary>
	public class RemoveLinkRecordsCmdBuilder : FRCMD
	{
		/// <summary> Constructor. </summary>
		/// <param name="iApplicationID">The application identifier.</param>
		/// <param name="iNamespaceID">The namespace identifier.</param>
		/// <param name="dtFrom">The period start.</param>
		/// <param name="dtTo">The period end.</param>
		/// <param name="arrUserIDs">The user identifiers.</param>
		public RemoveLinkRecordsCmdBuilder(int iApplicationID, int iNamespaceID, DateTime dtFrom, DateTime dtTo, IEnumerable<int> arrUserIDs, IEnumerable<int> arrLinkIDs, int iLinkTypeID, bool bUpdateEnds)
			: base(null, "_RemoveLinkRecords", 0)
		{
			AddSentence(new FRVAL("ApplicationID", iApplicationID));
			AddSentence(new FRVAL("NamespaceID", iNamespaceID));
			// The bounds travel as tick strings, and the executor rebuilds them as UTC DateTime
			// values.
			AddSentence(new FRVAL("From", dtFrom.Ticks.ToString()));
			AddSentence(new FRVAL("To", dtTo.Ticks.ToString()));
            // The executor treats only a value that parses to 1 as true.
            AddSentence(new FRVAL("UpdateEnds", bUpdateEnds));

			// Each id is sent as its own sentence, and the executor skips duplicates.
			foreach (int iUserID in arrUserIDs)
			{
				AddSentence(new FRVAL("UserID", iUserID));
			}

            foreach (int iLinkID in arrLinkIDs)
            {
                AddSentence(new FRVAL("LinkID", iLinkID));
            }

            // The writer applies the link type only when at least one LinkID was sent.
            AddSentence(new FRVAL("LinkTypeID", iLinkTypeID));
		}

        /// <summary>
        /// Covers the whole DateTime range with no user or link filter.
        /// </summary>
        public RemoveLinkRecordsCmdBuilder(int iApplicationID, int iNamespaceID, bool bUpdateEnds)
            :this(iApplicationID, iNamespaceID, DateTime.MinValue, DateTime.MaxValue, new int[]{}, new int[]{}, 0 , bUpdateEnds)
        {
        }
	}
}
