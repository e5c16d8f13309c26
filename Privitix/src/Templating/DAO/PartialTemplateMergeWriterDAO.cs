using System;

namespace Privitix.Templating.DAO
{
	/// <summary>
	/// DAO for partial template merges
	/// </summary>
	public class PartialTemplateMergeWriterDAO : Privitix.DAO.DAOBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public PartialTemplateMergeWriterDAO() : base( "partial_template_merge" )
		{
		}

		/// <summary>
		/// Add a partial template merge to a specified target and reference
		/// </summary>
		/// <param name="targetTemplate"></param>
		/// <param name="partialTemplate"></param>
		/// <param name="referenceGuid"></param>
		public void AddMerge(TemplateBag targetTemplate, TemplateBag partialTemplate, Guid referenceGuid)
		{
			// Create sql string
			string sql = "SELECT ptm.* FROM partial_template_merge ptm WHERE " +
				"ptm.target_template_id = " + targetTemplate.ID +
				" AND ptm.partial_template_id = " + partialTemplate.ID +
				" AND ptm.reference_guid = '" + referenceGuid.ToString() + "'";
				
			// Fill and update
			this.Fill( sql );
			// Writes the values to the current row from Fill: the match found by the query, or a
			// new row when none was found, so adding the same target, partial and reference twice
			// reuses one row.
			this.SetInteger( "target_template_id", targetTemplate.ID );
			this.SetString( "target_template_guid", targetTemplate.TemplateGuid.ToString() );
			this.SetInteger( "partial_template_id", partialTemplate.ID );
			this.SetString( "partial_template_guid", partialTemplate.TemplateGuid.ToString() );
			// The reference guid is stored as text, in the same form the queries match against.
			this.SetString( "reference_guid", referenceGuid.ToString() );
			this.Update();
		}

		/// <summary>
		/// Remove merge from target template
		/// </summary>
		/// <param name="targetTemplate"></param>
		/// <param name="partialTemplate"></param>
		/// <returns>Number of rows deleted</returns>
		public int RemoveMerge(TemplateBag targetTemplate, TemplateBag partialTemplate)
		{
			// Create sql
			string sql = "SELECT * FROM partial_template_merge WHERE target_template_id=" + targetTemplate.ID +
				" AND target_template_guid='" + targetTemplate.TemplateGuid.ToString() +
				"' AND partial_template_id=" + partialTemplate.ID +
				" AND partial_template_guid='" + partialTemplate.TemplateGuid.ToString() + "'";

			// Fill
			this.Fill( sql );
			// Counts rows marked for deletion; zero means no matching link, and Update then
			// changes nothing.
			int iCount = 0;

			// For each row
			foreach( System.Data.DataRow row in this.BaseTable.Rows )
			{
				// Delete
				row.Delete();
				// Delete only marks the row; it leaves the Rows collection unchanged, so the loop
				// can go on, and the database row goes only when Update runs.
				++iCount;
			}

			// Update data
			this.Update();
			return iCount;
		}

		/// <summary>
		/// Remove merge of a specific reference from target template
		/// </summary>
		/// <param name="targetTemplate"></param>
		/// <param name="partialTemplate"></param>
		/// <returns>Number of rows deleted</returns>
		public int RemoveMerge(TemplateBag targetTemplate, TemplateBag partialTemplate, System.Guid referenceGuid )
		{
			// Create sql
			string sql = "SELECT * FROM partial_template_merge WHERE target_template_id=" + targetTemplate.ID +
				" AND target_template_guid='" + targetTemplate.TemplateGuid.ToString() +
				"' AND partial_template_id=" + partialTemplate.ID +
				" AND partial_template_guid='" + partialTemplate.TemplateGuid.ToString() + 
				"' AND reference_guid='" + referenceGuid.ToString() + "'";

			// Fill
			this.Fill( sql );
			// Returns the number of rows that matched, which can differ from the number deleted:
			// with 2 matches it returns 2 but deletes nothing.
			int iCount = this.BaseTable.Rows.Count;

			// Should find 1 item, delete it
			if (this.BaseTable.Rows.Count == 1)
				this.BaseDataRow.Delete();

			// Update data
			this.Update();
			return iCount;
		}
	}
}
