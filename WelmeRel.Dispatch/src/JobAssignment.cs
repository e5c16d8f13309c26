/*
 * Represents one worker's assignment to a job: times, reminder seconds, state, creation date and
 * template name, plus a dictionary of custom properties. Through IPropertyContainer it gives
 * PropertyManager its ID and its template name as the namespace. Properties asks PropertyManager
 * to fill the dictionary on first read, and AddProperties stores items keyed by their meta name.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;

using WelmeRel.Online.Directory;
using Privitix.Directory;
using Privitix.Serialization;

namespace WelmeRel.Dispatch
{
	[Serialize]
	public class JobAssignment : IPropertyContainer
	{
		private int m_iID;
		private int m_iJobID;
		private GateUserBag m_Worker;		// WelmeRel.Online.Directory.GateUserBag
		private DateTime m_dtStartTime;
		private DateTime m_dtEndTime;
		private int m_iReminderSec;
		private DateTime m_dtStateModifiedDate;
		private JobAssignmentState m_State;
		private DateTime m_dtCreated;
		private string m_strTemplateName;
		/// <summary>
		/// Stays null until AddProperties first runs; keys are PropertyMeta.Name.
		/// </summary>
		private Dictionary<string, PropertyItem> m_dctProperties;

		public JobAssignment() 
		{}

		public JobAssignment(int iID, int iJobID, GateUserBag worker, DateTime dtStartTime, DateTime dtEndTime, 
			int iReminderSec, DateTime dtStateModifiedDate, JobAssignmentState state, DateTime dtCreated, 
			string strTemplateName)
		{
			m_iID = iID;
			m_iJobID = iJobID;
			m_Worker = worker;
			m_dtStartTime = dtStartTime;
			m_dtEndTime = dtEndTime;
			m_iReminderSec = iReminderSec;
			m_dtStateModifiedDate = dtStateModifiedDate;
			m_State = state;
			m_dtCreated = dtCreated;
			m_strTemplateName = strTemplateName;
		}

		[Serialize("id")]
		public int ID
		{
			get { return m_iID; }
			private set { m_iID = value; }
		}

		[Serialize("jobId")]
		public int JobID
		{
			get { return m_iJobID; }
			private set { m_iJobID = value; }
		}

		[Serialize]
		public GateUserBag Worker
		{
			get { return m_Worker; }
			private set { m_Worker = value; }
		}

		//[used in objects that doesn't inherit BOBase]
		public void SetWorker(GateUserBag worker)
		{
			m_Worker = worker;
		}

		[Serialize]
		public DateTime StartTime
		{
			get { return m_dtStartTime; }
			private set { m_dtStartTime = value; }
		}

		[Serialize]
		public DateTime EndTime
		{
			get { return m_dtEndTime; }
			private set { m_dtEndTime = value; }
		}

		[Serialize]
		public int ReminderSec
		{
			get { return m_iReminderSec; }
			private set { m_iReminderSec = value; }
		}

		[Serialize]
		public DateTime StateModifiedDate
		{
			get { return m_dtStateModifiedDate; }
			private set { m_dtStateModifiedDate = value; }
		}

		[Serialize]
		public JobAssignmentState State
		{
			get { return m_State; }
			private set { m_State = value; }
		}

		[Serialize]
		public DateTime Created
		{
			get { return m_dtCreated; }
			private set { m_dtCreated = value; }
		}

		[Serialize]
		public string TemplateName
		{
			get { return m_strTemplateName; }
			private set { m_strTemplateName = value; }
		}

		public Dictionary<string, PropertyItem> Properties
		{
			get 
			{
				// The fill runs only while the field is null, and the field is returned as it
				// stands afterwards. A dictionary that was set once, even an empty one, is never
				// reloaded.
				if (m_dctProperties == null)
				{
					// Lazy loading
					PropertyManager pm = new PropertyManager();
					pm.FillPropertyContainer(this);
				}
				return m_dctProperties; 
			}
			private set { m_dctProperties = value; }
		}

		public void AddProperties(IEnumerable<PropertyItem> propertyItems)
		{
			// Creating the dictionary here lets items be added before any lazy load, and it also
			// stops Properties from calling PropertyManager later.
			if (m_dctProperties == null)
			{
				m_dctProperties = new Dictionary<string, PropertyItem>();
			}
			foreach (PropertyItem pItem in propertyItems)
			{
				// This assigns through the indexer rather than Add, so an item whose meta name is
				// already present replaces the earlier one and the last duplicate wins.
				m_dctProperties[pItem.PropertyMeta.Name] = pItem;
			}
		}

		public IEnumerable<PropertyItem> GetProperties()
		{
			// Goes through Properties, so this call can trigger the lazy fill.
			return this.Properties.Values;
		}

		#region IPropertyContainer Members

		public int GetInstanceID()
		{
			return m_iID;
		}

		/// <summary>
		/// The template name serves as the property namespace for this container.
		/// </summary>
		public string GetNamespace()
		{
			return m_strTemplateName;
		}

		#endregion
	}
}
