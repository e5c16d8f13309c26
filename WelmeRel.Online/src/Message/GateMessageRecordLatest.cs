/*
 * Reads a user's current message records from UserDataStore on every lookup and caches nothing but
 * the user ID. Each public FindRecord overload ends in the private name match. A user missing from
 * the store yields an empty list, so every lookup then returns null.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Message;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Message.DAO;
using NLog;

namespace WelmeRel.Online.Message
{
    [Obsolete("160816: To get current message record values use UserDataStore.GetInstance()")]
	public class GateMessageRecordLatest
	{
        #region Static

        public static GateMessageRecordLatest GetRecordLatest(int iUserId)
		{
			return new GateMessageRecordLatest(iUserId);
		}

		#endregion Static

		private int _iUserID = 0;
		public GateMessageRecordLatest(int iUserID)
		{
			_iUserID = iUserID;
		}
		
        [Obsolete("Use UserDataStore")]
		public virtual GateMessageRecord FindRecord(MessageField field)
		{
            return FindRecord(field.Name);
		}
		/// <summary>
		/// The namespace arguments are ignored, so a name that exists in several namespaces returns
		/// whichever matching record comes first.
		/// </summary>
		[Obsolete("Use UserDataStore")]
        public virtual GateMessageRecord FindRecord(int iNamespaceID, string strName)
		{
            return FindRecord(strName);
		}
        [Obsolete("Use UserDataStore")]
		public virtual GateMessageRecord FindRecord(string strNamespace, string strName)
		{
			return FindRecord(strName);
		}
        
        [Obsolete("Use UserDataStore")]
        internal IList<GateMessageRecord> GetRecords()
        {
            return _GetRecords();
        }

        private GateMessageRecord FindRecord(string name)
        {
            // Exact, case-sensitive name match that returns null when nothing matches.
            return _GetRecords().Find(_rec => _rec.Field.Name == name);
        }

        private List<GateMessageRecord> _GetRecords()
        {
            UserDataBag user = UserDataStore.GetInstance().GetByID(_iUserID);
            if (user != null)
                return user.GateMessageRecords.ToList();
            
            return new List<GateMessageRecord>();
        }
	}
}
