/*
 * Read-only application tag that holds its kind and the IDs of the applications it tags;
 * ApplicationTagWriter is named as its representing BO type. The ID list is copied on construction
 * and exposed only as a read-only view.
 */
using System;
using System.Collections.Generic;

using Privitix.Serialization;
using Privitix.Directory.Security;
using Privitix.DAO;

namespace Privitix.Directory
{
	/// <summary>
    /// Application tag "bag". Readonly. Created by the tag reader.</summary>
	[Serialize()]
    public class ApplicationTag : Tag, IBORepresentation
    {
        private ApplicationTagKind m_kind;
        private List<int> m_lstTaggedApplicationIDs = null;

        public ApplicationTag(int iID, string strName, string strDescription, int iApplicationId, ApplicationTagKind kind, List<int> lstTaggedApplicationIDs) : base(iID, strName, strDescription, iApplicationId)
        {
			m_kind = kind;
            // Copies the list so later changes to the caller's list do not affect the tag; a null
            // list becomes an empty one.
            m_lstTaggedApplicationIDs = lstTaggedApplicationIDs == null ? new List<int>() : new List<int>(lstTaggedApplicationIDs);
		}

        public override Type RepresentingBOType {
            get { return typeof(ApplicationTagWriter); }
        }

        /// <summary>
        /// Replaces a null list with an empty one, so IsInTag and ApplicationIDs never work on
        /// null.
        /// </summary>
        private void FixTaggedApplications() {
            if (m_lstTaggedApplicationIDs == null) m_lstTaggedApplicationIDs = new List<int>();
        }

		/// <summary>
        /// Checks whether an application is tagged
        /// </summary>
        /// <param name="iTaggedApplicationID"></param>
        /// <returns></returns>
        public bool IsInTag(int iTaggedApplicationID)
        {
            FixTaggedApplications();
			return m_lstTaggedApplicationIDs.Contains(iTaggedApplicationID);
		}
		
		[Serialize("application_ids")]
        public System.Collections.ObjectModel.ReadOnlyCollection<int> ApplicationIDs
        {
            get {
                FixTaggedApplications();
                // Wraps the list instead of copying it, so the view reflects the list but cannot
                // change it.
                return m_lstTaggedApplicationIDs.AsReadOnly();
            }
        }

		public ApplicationTagKind ApplicationTagKind
        {
            get { return m_kind; }
        }
    }
}
