using System;
using System.Data;
using System.Collections.Generic;
using System.Text;

namespace Privitix.Templating.DAO
{
	/// <summary>
	/// DAO object for partial template merges
	/// </summary>
	public class PartialTemplateMergeReaderDAO : Privitix.DAO.DAOReaderBase
	{
		/// <summary>
		/// Holds the text of the query being built; GetSqlCommand returns it, so each query method
		/// must set it before calling Execute.
		/// </summary>
		private string m_strSqlCommand;

		/// <summary>
		/// Get merges for a pecific partial template
		/// </summary>
		/// <param name="partialTemplateGuid">Partial template guid</param>
		/// <returns>Collection of merges</returns>
		public IEnumerable<PartialTemplateMergeInfo> GetPartialTemplateMergesByPartialTemplateAndReference(Guid partialTemplateGuid)
		{
			// Build command
			this.m_strSqlCommand = "SELECT ptm.* FROM partial_template_merge ptm " +
				"WHERE ptm.partial_template_guid = '" + partialTemplateGuid.ToString() + "'";
			// The method is an iterator, so the command is built and run only when the caller
			// starts enumerating, not when the method is called.
			foreach (IDataReader reader in this.Execute())
			{
				// Create partial template merge
				yield return this.DataRowToPartialTemplateMergeInfo(reader);
			}
		}
		/// <summary>
		/// Get merges for a specific partial template and reference
		/// </summary>
		/// <param name="partialTemplateGuid">Partial template guid</param>
		/// <param name="referenceGuid">Reference guid</param>
		/// <returns>Collection of merges</returns>
		public IEnumerable<PartialTemplateMergeInfo> GetPartialTemplateMergesByPartialTemplateAndReference(Guid partialTemplateGuid,
			Guid referenceGuid )
		{
			// Build command
			this.m_strSqlCommand = "SELECT ptm.* FROM partial_template_merge ptm " +
				"WHERE ptm.partial_template_guid = '" + partialTemplateGuid.ToString() + "' " +
				"AND ptm.reference_guid = '" + referenceGuid.ToString() + "'";
			// Both the partial template guid and the reference guid must match; an empty sequence
			// means no link exists for that pair.
			foreach (IDataReader reader in this.Execute())
			{
				// Create partial template merge
				yield return this.DataRowToPartialTemplateMergeInfo(reader);
			}
		}

		/// <summary>
		/// Get merges for a specific target template
		/// </summary>
		/// <param name="targetTemplateID">Target template ID</param>
		/// <returns>Collection of merges</returns>
		public IEnumerable<PartialTemplateMergeInfo> GetPartialTemplateMergesByTargetTemplate(int targetTemplateID)
		{
			// Build command
			this.m_strSqlCommand = "SELECT ptm.* FROM partial_template_merge ptm " +
				"WHERE ptm.target_template_id = " + targetTemplateID;
			// The ID is an int joined into the text unquoted, so the SQL always gets a plain
			// number; no rows gives an empty sequence.
			foreach (IDataReader reader in this.Execute())
			{
				// Create partial template merge
				yield return this.DataRowToPartialTemplateMergeInfo(reader);
			}
		}

		/// <summary>
		/// Indicates if a partial template is merged to target
		/// </summary>
		/// <param name="iPartialTemplateID">Partial template ID</param>
		/// <param name="iTargetTemplateID">Target template ID</param>
		/// <returns>True if merged, false otherwise</returns>
		public bool IsPartialMerged(int iPartialTemplateID, int iTargetTemplateID)
		{
			// Build command
			this.m_strSqlCommand = 
				string.Format( "SELECT COUNT(*) AS cnt FROM partial_template_merge WHERE target_template_id = {0}" +
				" AND partial_template_id = {1}", iTargetTemplateID, iPartialTemplateID);
			// Stays false if the reader returns no row, so a missing result reads as "not merged".
			bool retVal = false;
			foreach (IDataReader reader in this.Execute())
			{
				// COUNT(*) always gives one row, so this sets the result once; any count above
				// zero, such as 2 duplicate links, still gives true.
				retVal = Privitix.DAO.DAOReaderBase.GetInteger(reader, "cnt") > 0;
			}

			return retVal;
		}

		/// <summary>
		/// Get merges for a specific target template guid
		/// </summary>
		/// <param name="targetTemplateGuid">Target template guid</param>
		/// <returns>Collection of merges</returns>
		public IEnumerable<PartialTemplateMergeInfo> GetPartialTemplateMergesByTargetTemplate(Guid targetTemplateGuid)
		{
			// Build command
			this.m_strSqlCommand = "SELECT ptm.* FROM partial_template_merge ptm " +
				"WHERE ptm.target_template_guid = '" + targetTemplateGuid.ToString() + "'";
			// Filters on the target template guid column rather than the numeric target ID used by
			// the other overload.
			foreach (IDataReader reader in this.Execute())
			{
				// Create partial template merge
				yield return this.DataRowToPartialTemplateMergeInfo(reader);
			}
		}
		/// <summary>
		/// Get the partial template merges for a specific target, template and reference
		/// </summary>
		/// <param name="íTargetTemplateId">Target template Id</param>
		/// <param name="referenceGuid">Reference id</param>
		public IEnumerable<PartialTemplateMergeInfo> GetPartialTemplateMergesByTargetTemplateAndReference(int íTargetTemplateId, Guid referenceGuid)
		{
			// Build command
			this.m_strSqlCommand = "SELECT ptm.* FROM partial_template_merge ptm " +
				"WHERE ptm.target_template_id =" + íTargetTemplateId + " " +
				"AND ptm.reference_guid = '" + referenceGuid.ToString() + "'";
			// Only links whose target ID and reference guid both match are returned.
			foreach (IDataReader reader in this.Execute())
			{
				// Create partial template merge
				yield return this.DataRowToPartialTemplateMergeInfo(reader);
			}
		}
		/// <summary>
		/// Convert a datarow to a partial template merge object
		/// </summary>
		/// <param name="reader">Data reader</param>
		/// <returns>Partial template merge info object</returns>
		private PartialTemplateMergeInfo DataRowToPartialTemplateMergeInfo(IDataReader reader)
		{
			// The guid columns are read as strings and parsed; a null or badly formed value makes
			// the Guid constructor throw.
			return new PartialTemplateMergeInfo(
				Privitix.DAO.DAOReaderBase.GetInteger(reader, "target_template_id" ),
				new System.Guid( Privitix.DAO.DAOReaderBase.GetString(reader, "target_template_guid") ),
				Privitix.DAO.DAOReaderBase.GetInteger(reader, "partial_template_id" ),
				new System.Guid( Privitix.DAO.DAOReaderBase.GetString(reader, "partial_template_guid") ),
				new System.Guid( Privitix.DAO.DAOReaderBase.GetString(reader, "reference_guid") ) );
		}

		/// <summary>
		/// Return the sql command to execute
		/// </summary>
		/// <returns></returns>
		protected override string GetSqlCommand()
		{
			// Returns whatever query the last method set; because the methods defer running, a
			// second enumerator started before the first one executes can change the text the
			// first one runs.
			return this.m_strSqlCommand;
		}
	}
}
