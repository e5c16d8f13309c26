/*
 * One script notifier's data is carried for serialization as an immutable bag, and a reader
 * fetches these bags by rule ID. The Serialize attributes rename some members in the output, to
 * scriptNotifierID, ruleId and updateTimestamp. Script and ScriptExecutionModes carry no
 * attribute. The reader creates its DAO on first use and forwards the rule IDs to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Privitix.DAO;

namespace WelmeRel.Online.Notification.Script
{
	#region ScriptNotifierBag

	/// <summary>
	/// Data structure for IScriptNotifierInfo
	/// </summary>
	[Privitix.Serialization.Serialize]
	public struct ScriptNotifierBag
	{
		readonly int m_iScriptNotifierID;
		readonly int m_iNotifierID; 
		/// <summary>
		/// This field is exposed as RuleID and serialized as ruleId.
		/// </summary>
		readonly int m_iExpressionEvaluatorID; 
		readonly int m_iApplicationID; 
		readonly string m_strScript; 
		/// <summary>
		/// Serialized only through ExecutionMode, as the combined integer.
		/// </summary>
		readonly Notification.Script.ScriptExecutionModeWriter m_semExecutionModes;
		readonly DateTime m_dtTimestamp;
		
		public ScriptNotifierBag(
			int iScriptNotifierID, 
			int iNotifierID, 
			int iExpressionEvaluatorID, 
			int iApplicationID,	
			string strScript, 
			Notification.Script.ScriptExecutionModeWriter semExecutionModes,
			DateTime dtTimestamp)
		{
			m_iScriptNotifierID = iScriptNotifierID;
			m_iNotifierID = iNotifierID;
			m_iExpressionEvaluatorID = iExpressionEvaluatorID;
			m_iApplicationID = iApplicationID;
			m_strScript = strScript;
			m_semExecutionModes = semExecutionModes;
			m_dtTimestamp = dtTimestamp;
		}

		[Privitix.Serialization.Serialize("scriptNotifierID")]
		public int ScriptNotifierID
		{
			get { return m_iScriptNotifierID; }
		}

		[Privitix.Serialization.Serialize]
		public int NotifierID
		{
			get { return m_iNotifierID; }
		}

		[Privitix.Serialization.Serialize("ruleId")]
		public int RuleID
		{
			get { return m_iExpressionEvaluatorID; }
		}

		[Privitix.Serialization.Serialize]
		public int ApplicationID
		{
			get { return m_iApplicationID; }
		}

		[Privitix.Serialization.Serialize]
		public int ExecutionMode
		{
			get
			{
				// The modes are flattened to one integer with GetExecutionModesCombined, the same
				// value that is stored in script_execution_mode.
				return m_semExecutionModes.GetExecutionModesCombined();
			}
		}

		/// <summary>
		/// Has no Serialize attribute, unlike the IDs, ExecutionMode and ServerTimeStamp.
		/// </summary>
		public string Script
		{
			get { return m_strScript; }
		}

		/// <summary>
		/// Convenience
		/// </summary>
		public ScriptExecutionModeWriter ScriptExecutionModes
		{
			get
			{
				return m_semExecutionModes;
			}
		}

		/// <summary>
		/// DateTime when notifier was updated last, by the user
		/// </summary>
		[Privitix.Serialization.Serialize("updateTimestamp")]
		public DateTime ServerTimeStamp
		{
			get
			{
				return m_dtTimestamp;
			}
		}
	}	

    #endregion

	#region ScriptNotifierReader

    public class ScriptNotifierReader : BOReaderBase
	{
        /// <summary>
        /// Enumeration is deferred: the query runs only when the caller iterates the result.
        /// </summary>
        public IEnumerable<ScriptNotifierBag> GetScriptNotifierInfo(int[] rules)
		{
            return DAO.GetEventScriptNotifiers(rules);
		}

        /// <summary>
        /// The DAO is created on first access and reused after that, since it is stored in
        /// DaoBaseObject.
        /// </summary>
        protected DAO.ScriptNotifierReaderDAOSQL DAO
		{
			get
			{
				/* Lazy load */
                if (DaoBaseObject == null)
                    DaoBaseObject = new WelmeRel.Online.Notification.Script.DAO.ScriptNotifierReaderDAOSQL();

				return (WelmeRel.Online.Notification.Script.DAO.ScriptNotifierReaderDAOSQL)DaoBaseObject;
			}
		}
	}

	#endregion
}
