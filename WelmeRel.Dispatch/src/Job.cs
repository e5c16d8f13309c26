/*
 * Holds one serializable job: name, description, template name, start and end locations, a
 * contact, a user and a list of assignments. The Contact and User setters keep the matching id
 * fields in step, while SetID and SetUser change only the ids. JobTemplate.NewJob builds jobs
 * through the full constructor with id 0. NewAssignment creates an assignment carrying this job's
 * ID and TemplateName but does not put it in the list; AddAssignment does that.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;

using WelmeRel.Online.Directory;
using Privitix.Geo;
using Privitix.Serialization;

namespace WelmeRel.Dispatch
{
	[Serialize]
	public class Job
	{
		private int m_iID;

		// Properties
		private string m_strName;
		private string m_strDescription;
		private string m_strTemplateName;

		private Location m_StartLocation;
		private Location m_EndLocation;

		// Extra job assignment info
		private int m_iContactID = 0;
		/// <summary>
		/// Kept alongside m_iContactID; the constructor and the Contact setter copy Id from the bag
		/// so both agree.
		/// </summary>
		private GateUserBag m_Contact;

		private int m_iUserID = 0;
		private GateUserBag m_User;

		private List<JobAssignment> m_lstAssignments = new List<JobAssignment>();

		public Job()
		{}

		/// <summary>
		/// GateUserBag is a value type here (NewAssignment takes it as a nullable), so contact.Id
		/// and user.Id are read without null checks.
		/// </summary>
		public Job(int iID, string strName, string strDescription, string strTemplateName, Location startLocation, Location endLocation, GateUserBag contact, GateUserBag user)
		{
			m_iID = iID;

			m_strName = strName;
			m_strDescription = strDescription;
			m_strTemplateName = strTemplateName;

			m_StartLocation = startLocation;
			m_EndLocation = endLocation;

			m_Contact = contact;
			m_iContactID = contact.Id;

			m_User = user;
			m_iUserID = user.Id;

			m_lstAssignments = new List<JobAssignment>();
		}

		[Serialize("id")]
		public int ID
		{
			get { return m_iID; }
			private set { m_iID = value; }
		}

		//[used in objects that doesn't inherit BOBase]
		public void SetID(int iID)
		{
			m_iID = iID;
		}

		[Serialize]
		public string Name
		{
			get { return m_strName; }
			private set { m_strName = value; }
		}

		[Serialize]
		public string Description
		{
			get { return m_strDescription; }
			private set { m_strDescription = value; }
		}

		[Serialize]
		public string TemplateName
		{
			get { return m_strTemplateName; }
			private set { m_strTemplateName = value; }
		}

		[Serialize]
		public Location StartLocation
		{
			get { return m_StartLocation; }
			private set { m_StartLocation = value; }
		}


		[Serialize]
		public Location EndLocation
		{
			get { return m_EndLocation; }
			private set { m_EndLocation = value; }
		}

		[Serialize]
		public int ContactID
		{
			get { return m_iContactID; }
			private set { m_iContactID = value; }
		}

		[Serialize]
		public GateUserBag Contact
		{
			get { return m_Contact; }
			private set 
			{ 
				m_Contact = value; 
				m_iContactID = value.Id;
			}
		}

		[Serialize]
		public int UserID
		{
			get { return m_iUserID; }
			private set { m_iUserID = value; }
		}

		[Serialize]
		public GateUserBag User
		{
			get { return m_User; }
			private set 
			{ 
				m_User = value; 
				m_iUserID = value.Id;
			}
		}

		//[used in objects that doesn't inherit BOBase]
		public void SetUser(int iUserID)
		{
			// Only the id changes; m_User keeps whatever bag it held before.
			m_iUserID = iUserID;
		}

		[Serialize]
		public JobAssignment[] Assignments
		{
			// ToArray returns a new array, so changing it does not touch the job's list;
			// AddAssignment is the way to add.
			get { return m_lstAssignments.ToArray(); }
			private set 
			{ 
				// A null value gives an empty list, so the getter and AddAssignment never meet a
				// null list.
				m_lstAssignments = 
					value == null ? new List<JobAssignment>() : new List<JobAssignment>(value); 
			}
		}

		public void AddAssignment(JobAssignment assignment)
		{
			m_lstAssignments.Add(assignment);
		}

		/// <summary>
		/// Null arguments fall back to an empty GateUserBag or DateTime.MinValue, and id, reminder
		/// seconds and Created are set to 0, 0 and MinValue. For example, NewAssignment(null, null,
		/// null, null, Queued) yields a blank queued assignment for this job.
		/// </summary>
		public JobAssignment NewAssignment(GateUserBag? worker, DateTime? dtStartTime, DateTime? dtEndTime, 
			DateTime? dtStateModifiedDate, JobAssignmentState state)
		{
			// The job assignment object has no id yet
			return new JobAssignment(0, 
				this.ID, 
				worker == null ? new GateUserBag() : worker.Value,	// Default empty GateUserBag
				dtStartTime == null ? DateTime.MinValue : dtStartTime.Value,
				dtEndTime == null ? DateTime.MinValue : dtEndTime.Value,
				0,	// No reminder yet
				dtStateModifiedDate == null ? DateTime.MinValue : dtStateModifiedDate.Value,
				state,
				DateTime.MinValue, // Not written to database yet
				this.TemplateName
				);
		}
	}
}
