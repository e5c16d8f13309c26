using System;

namespace Privitix.Templating
{
	/// <summary>
	/// One row of partial_template_merge: a partial template merged into a target template for a reference.
	/// </summary>
	public class PartialTemplateMergeInfo
	{
		private int m_iTargetTemplateID;
		private Guid m_targetTemplateGuid;
		private int m_iPartialTemplateID;
		private Guid m_partialTemplateGuid;
		private Guid m_referenceGuid;

		public PartialTemplateMergeInfo(int iTargetTemplateID, Guid targetTemplateGuid, int iPartialTemplateID, Guid partialTemplateGuid, Guid referenceGuid)
		{
			m_iTargetTemplateID = iTargetTemplateID;
			m_targetTemplateGuid = targetTemplateGuid;
			m_iPartialTemplateID = iPartialTemplateID;
			m_partialTemplateGuid = partialTemplateGuid;
			m_referenceGuid = referenceGuid;
		}

		public int TargetTemplateID { get { return m_iTargetTemplateID; } }

		public Guid TargetTemplateGuid { get { return m_targetTemplateGuid; } }

		public int PartialTemplateID { get { return m_iPartialTemplateID; } }

		public Guid PartialTemplateGuid { get { return m_partialTemplateGuid; } }

		/// <summary>
		/// Guid of the object that caused the merge, Guid.Empty when none.
		/// </summary>
		public Guid ReferenceGuid { get { return m_referenceGuid; } }
	}
}
