/*
 * Holds a directory view as an immutable value: ID, name, description, tag IDs, a match-all-tags
 * flag, an application ID and a status bit mask. Status matching gets a status from GateUserBag,
 * passing a fixed 600 as the first argument, and ANDs it with the mask. Equals and GetHashCode
 * compare only the ID.
 */
using System.Collections.ObjectModel;using System;
using System.Collections.Generic;
using Privitix.Serialization;
using System.Diagnostics;


namespace WelmeRel.Online.Directory
{
    [SerializeAttribute("view")]
    [DebuggerDisplay("ID={ID}, Name={Name}")]
    public struct View : Privitix.IBORepresentation
	{
		private int m_iID;
		private string m_strName;
		private string m_strDescription;
		private List<int> m_listTagsIDs;
		private int m_iStatusFilter;
		private bool m_bMatchAllTags;
        private int m_iApplicationID;

		public View(int iID, string strName, string strDescription, int iStatusFilter, List<int> listTagIDs, bool bMatchAllTags, int iApplicationID)
		{
			m_iID = iID;
			m_strName = strName;
			m_strDescription = strDescription;
			m_iStatusFilter = iStatusFilter;
			// Copying the list means later changes to the caller's list do not reach the view. A
			// null list makes this constructor throw.
			m_listTagsIDs = new List<int>(listTagIDs);
			m_bMatchAllTags = bMatchAllTags;
            m_iApplicationID = iApplicationID;
		}

		[SerializeAttribute("id")]
		public int ID
		{
			get { return m_iID; }
		}

		[SerializeAttribute]
		public string Name
		{
			get { return m_strName; }
		}

		[SerializeAttribute]
		public string Description
		{
			get { return m_strDescription; }
		}
		
		[SerializeAttribute]
		public bool MatchAllTags
		{
			get { return m_bMatchAllTags; }
		}

		[SerializeAttribute]
		public GateUserNetStatus StatusFilter
		{
			get
			{
				// A stored value of zero or less selects all four statuses, so every status
				// matches. A positive value is used as the mask exactly as stored.
				GateUserNetStatus status = GateUserNetStatus.Sending | GateUserNetStatus.Connected | GateUserNetStatus.Offline | GateUserNetStatus.NeverBeenConnected;
				if (m_iStatusFilter > 0)
					status = (GateUserNetStatus)m_iStatusFilter;
                
                return status;
			}
		}

		[SerializeAttribute]
		public System.Collections.ObjectModel.ReadOnlyCollection<int> TagIDs
		{
			// This wraps the internal list without copying it. On default(View) that list is null,
			// so this getter throws.
			get { return m_listTagsIDs.AsReadOnly(); }
		}

        public int ApplicationID
        {
            get { return m_iApplicationID; }
        }

		public bool MatchStatusFilter(DateTime posTimeStamp, DateTime devTimeStamp)
		{
			return (StatusFilter & GateUserBag.GetStatus(600, posTimeStamp, devTimeStamp)) != 0;
		}

        public bool MatchStatusFilter(GateUserBag user)
        {
            return (StatusFilter & user.GetStatus(600)) != 0;
        }

		private delegate GateUserNetStatus fnNetStatus(int iIDleTimeout, DateTime posTimeStamp, DateTime devTimeStamp);

		public IEnumerable<GateUserBag> Filter(IEnumerable<GateUserBag> gateUsers)
		{
			foreach (GateUserBag b in gateUsers)
			{
                // Users are tested lazily as the result is enumerated, and they keep their input
                // order.
                if (!MatchStatusFilter(b))
					continue;

				yield return b;
			}
		}

		public override string ToString()
		{
			return m_strName;
		}

        public override bool Equals(object obj)
        {
            return ((View)obj).GetHashCode() == this.GetHashCode();
        }

		/// <summary>
		/// The hash comes only from the ID's string form, so views with equal IDs but different
		/// names or tags count as equal.
		/// </summary>
		public override int GetHashCode()
		{
			string strView = m_iID.ToString();
			return strView.GetHashCode();
		}

        public Type RepresentingBOType
        {
            get { return typeof(ViewWriter); }
        }
    }
}
