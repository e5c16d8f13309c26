/*
 * Reads rows of custom_field_template_item, either as bare template item IDs or as
 * CustomFieldTemplateItemBag objects built from whole rows. Each public method stores its query in
 * m_strSQL, which GetSqlCommand hands back, and then reads from Execute(). The reading code runs
 * as iterators, so a query only runs once the caller starts enumerating. Results should therefore
 * be consumed before another read method is called on the same instance. Consecutive rows that
 * share a template_item_id collapse into one bag.
 */
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.CustomFields.DAO
{
	public class CustomFieldTemplateItemReaderDAO : DAOReaderBase
	{
		#region Members
		/// <summary>
		/// Query text for the current read; every read method overwrites it, so one instance can
		/// serve only one query at a time.
		/// </summary>
		private string m_strSQL = null;

		#endregion
		
		#region Public methods
		#region Read
		/// <summary>
		/// Returns the ID of the items that has the same DesignerItemID as one of the ID in the input list
		/// </summary>
		/// <param name="lstDesignerItemID"></param>
		/// <returns></returns>
		public IEnumerable<int> GetAffectedTemplateItems(IEnumerable<int> lstDesignerItemID)
		{
			// The base class helper turns the ID list into the IN list; because this method is an
			// iterator, this line only runs on first enumeration.
			m_strSQL = "SELECT template_item_id FROM custom_field_template_item WHERE designer_item_id IN " + BuildWhereInSQLString<int>(lstDesignerItemID);

			foreach (IDataReader objReader in Execute())
			{
				yield return GetInteger(objReader, "template_item_id");
			}
		}

		/// <summary>
		/// Returns the template items that belong to the given template
		/// </summary>
		/// <param name="iCustomFieldTemplateID"></param>
		/// <returns></returns>
		public IEnumerable<CustomFieldTemplateItemBag> GetCustomFieldTemplateItemsByTemplateID( int iCustomFieldTemplateID)
		{
			m_strSQL = "SELECT * FROM custom_field_template_item WHERE template_id = '" + iCustomFieldTemplateID + "'";

			// Start 0 and count -1 turn paging off, so every returned row is read.
			return ExecuteGateCustomFieldTemplateItemReader(0, -1);
		}

		public IEnumerable<CustomFieldTemplateItemBag> GetAllCustomFieldTemplateItems()
		{
			m_strSQL = "SELECT * FROM custom_field_template_item";
			return ExecuteGateCustomFieldTemplateItemReader(0, -1);
		}

		/// <summary>
		/// Pages by item rather than by row: iRowCount counts changes of template_item_id, and rows
		/// before iStartIndex are only tracked in the Next variables. The loop stops once iRowCount
		/// reaches iStartIndex + iCount, and a count of -1 removes that limit. A template_item_id
		/// of 0 means that no item is loaded yet.
		/// </summary>
		protected virtual IEnumerable<CustomFieldTemplateItemBag> ExecuteGateCustomFieldTemplateItemReader(int iStartIndex, int iCount)
		{
			IDataReader objReader;
			CustomFieldTemplateItemBag objBag = null;

			int iTemplateItemID = 0;
			int iDesignerItemID = 0;
			int iTemplateID = 0;
			int iVisible = 0;
			int iRequired = 0;
			int iRowCount = 0;
			int iNextTemplateItemID = 0;
			int iNextDesignerItemID = 0;
			int iNextTemplateID = 0;
			int iNextVisible = 0;
			int iNextRequired = 0;
			string strDefaultValue = " ";
			string strNextDefaultValue = " ";

			foreach (IDataReader objData in Execute())
			{
				objReader = objData as IDataReader;
				if (iCount == -1 || iRowCount < (iStartIndex + iCount))
				{
					if (iRowCount >= iStartIndex)
					{
						if (iTemplateItemID == 0)
						{
							iTemplateItemID = GetInteger(objReader, "template_item_id");
							iDesignerItemID = GetInteger(objReader, "designer_item_id");
							iTemplateID = GetInteger(objReader, "template_id");
							iVisible = GetInteger(objReader, "visible");
							iRequired = GetInteger(objReader, "required");
							strDefaultValue = GetString(objReader, "default_value");
						} if (iTemplateItemID != GetInteger(objReader, "template_item_id"))
						{
							// Example with rows whose IDs are 5, 5, 7: the first row loads item 5,
							// the second matches and adds nothing, the third differs so item 5 is
							// yielded here and item 7 is loaded, and item 7 is yielded after the
							// loop.
							objBag = new CustomFieldTemplateItemBag(iTemplateItemID, iDesignerItemID, iTemplateID, iVisible > 0, iRequired > 0, strDefaultValue);
							yield return objBag;
							iTemplateItemID = GetInteger(objReader, "template_item_id");
							iDesignerItemID = GetInteger(objReader, "designer_item_id");
							iTemplateID = GetInteger(objReader, "template_id");
							iVisible = GetInteger(objReader, "visible");
							iRequired = GetInteger(objReader, "required");
							strDefaultValue = GetString(objReader, "default_value");
							iRowCount++;
						}
					} else
					{
						if (iNextTemplateItemID == 0)
						{
							iNextTemplateItemID = GetInteger(objReader, "template_item_id");
							iNextDesignerItemID = GetInteger(objReader, "designer_item_id");
							iNextTemplateID = GetInteger(objReader, "template_id");
							iNextVisible = GetInteger(objReader, "visible");
							iNextRequired = GetInteger(objReader, "required");
							strNextDefaultValue = GetString(objReader, "default_value");
						} else if (iNextTemplateItemID != GetInteger(objReader, "template_item_id"))
						{
							iNextTemplateItemID = GetInteger(objReader, "template_item_id");
							iNextDesignerItemID = GetInteger(objReader, "designer_item_id");
							iNextTemplateID = GetInteger(objReader, "template_id");
							iNextVisible = GetInteger(objReader, "visible");
							iNextRequired = GetInteger(objReader, "required");
							strNextDefaultValue = GetString(objReader, "default_value");
							iRowCount++;
						}
					}
				} else
				{
					break;
				}
			}

			// Yields the last item held, which the loop never emits because no later row differs
			// from it; skipped when no row fell in range.
			if (iTemplateItemID != 0)
			{
				objBag = new CustomFieldTemplateItemBag(iTemplateItemID, iDesignerItemID, iTemplateID, iVisible > 0, iRequired > 0, strDefaultValue);
				yield return objBag;
			}
		}

		#endregion
		#endregion

		#region Protected methods

		/// <summary>
		/// Supplies whichever query a read method stored last.
		/// </summary>
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
		#endregion
	}
}
