/*
 * Carries the outcome of a batch update as two lists of usernames: users that were unknown and
 * users whose update failed. Both lists are exposed through getter-only properties marked with the
 * Serialize attribute. The parameterless constructor starts both lists empty.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Privitix.Serialization;

namespace WelmeRel.Online.Batch.Bags
{
	/// <summary>
	/// Object info on updated result, i.e the unknown users and the users whose update failed.
	/// </summary> 
	
	[Serialize]
    public class BatchUpdateResult
    {
        List<string>        _lstUnknownUsers;
        List<string>        _lstFailedUpdates;
        

        public BatchUpdateResult()
        {
            _lstUnknownUsers = new List<string>();
            _lstFailedUpdates = new List<string>();
        }

        /// <summary>
        /// Keeps the given lists by reference, so later changes by the caller show through. A null
        /// argument leaves the matching property null.
        /// </summary>
        public BatchUpdateResult(List<string> lstUnknownUsers, List<string> lstFailedUpdates)
        {
            _lstUnknownUsers = lstUnknownUsers;
            _lstFailedUpdates = lstFailedUpdates;
        }

        [Serialize]
        public List<string> UnknownUsers
        {
            get
            {
                return _lstUnknownUsers;
            }
        }


        [Serialize]
        public List<string> FailedUpdates
        {
            get
            {
                return _lstFailedUpdates;
            }
        }
    }
}
