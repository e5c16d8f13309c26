/*
 * Reads location categories and their application links through the inherited reader base. Each
 * method assigns the shared m_strSQL field and then enumerates Execute(), which yields one
 * IDataReader per result row. Because every method is an iterator, the SQL is assigned and run
 * only when the caller starts enumerating. Three of the methods find grants through the
 * application's '_Master' tag holding the '_ReadLocationCategory' privilege, joined through
 * tag_privileges_obj to the granted object id.
 */
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using Privitix.Geo.DAO;

namespace WelmeRel.PointsOfInterest.DAO
{
	/// <summary>
	/// An extended reader class.
	/// </summary>
	public class LocationCategoryReaderDAO : Privitix.Geo.DAO.LocationCategoryReaderDAO
	{
		/// <summary>
		/// Get a list of all categories
		/// </summary>
		/// <returns></returns>
		public IEnumerable<LocationCategoryBag> GetCategoriesExt()
		{
			// The LEFT JOIN keeps categories whose application_id matches no application row, so
			// every category is listed once per matching application row, sorted by name.
			m_strSQL = "SELECT lc.*,a.name application_name FROM location_category lc LEFT JOIN applications a ON a.application_id = lc.application_id ORDER BY lc.category_name ASC";

			foreach (IDataReader reader in Execute())
			{
				// Each row is mapped into a bag in the constructor's order: id, name, zoom range,
				// both icons, application id and name, then the geocoding and template fields.
				LocationCategoryBag b = new LocationCategoryBag(DAOReaderBase.GetInteger(reader, "location_category_id"), DAOReaderBase.GetString(reader, "category_name")
					, DAOReaderBase.GetInteger(reader, "min_zoom")
					, DAOReaderBase.GetInteger(reader, "max_zoom")
					, DAOReaderBase.GetString(reader, "icon_src")
					, DAOReaderBase.GetString(reader, "icon_src_active")
					, DAOReaderBase.GetInteger(reader, "application_id")
					, DAOReaderBase.GetString(reader, "application_name")
					, GetInteger("gc_tolerance")
					, GetInteger("gc_address_options")
					, GetInteger("custom_field_template_id"));

				yield return b;
			}
		}

		/// <summary>
		/// Get the categories readable by an application.
		/// </summary>
		/// <returns></returns>
		internal IEnumerable<LocationCategoryBag> GetCategoriesByApplication(int iApplicationID)
		{
			// Keeps only categories the given application may read through its '_Master' tag, and
			// drops any category whose name starts with '_'.
			m_strSQL = "SELECT lc.* FROM tag t " +
					   "JOIN tag_privileges tp ON tp.tag_id = t.tag_id " +
					   "JOIN privilege p ON p.privilege_id = tp.privilege_id " +
					   "JOIN tag_privileges_obj tpo ON tpo.tag_id = tp.tag_id AND tpo.privilege_id = tp.privilege_id " +
					   "JOIN location_category lc ON tpo.obj_id = lc.location_category_id " +
					   "WHERE t.tag_name = '_Master' AND t.application_id = " + iApplicationID +
					   " AND p.name = '_ReadLocationCategory' AND SUBSTRING(lc.category_name, 1, 1) != '_'";

			foreach (IDataReader reader in Execute())
			{
				// The application name is left empty because this query does not join the
				// applications table.
				LocationCategoryBag b = new LocationCategoryBag(DAOReaderBase.GetInteger(reader, "location_category_id"), DAOReaderBase.GetString(reader, "category_name")
					, DAOReaderBase.GetInteger(reader, "min_zoom")
					, DAOReaderBase.GetInteger(reader, "max_zoom")
					, DAOReaderBase.GetString(reader, "icon_src")
					, DAOReaderBase.GetString(reader, "icon_src_active")
					, DAOReaderBase.GetInteger(reader, "application_id")
					, string.Empty
					, GetInteger("gc_tolerance")
					, GetInteger("gc_address_options")
					, GetInteger("custom_field_template_id"));
				yield return b;
			}
		}

		public IEnumerable<int> GetCategoryIDsByApplication(int iApplicationID)
		{
			// This uses the same joins and filters as GetCategoriesByApplication but returns only
			// the ids, so a change to one filter should be mirrored here to keep both results
			// aligned.
			m_strSQL = "SELECT tpo.obj_id FROM tag t " +
					   "JOIN tag_privileges tp ON tp.tag_id = t.tag_id " +
					   "JOIN privilege p ON p.privilege_id = tp.privilege_id " +
					   "JOIN tag_privileges_obj tpo ON tpo.tag_id = tp.tag_id AND tpo.privilege_id = tp.privilege_id " +
					   "JOIN location_category lc ON tpo.obj_id = lc.location_category_id " +
					   "WHERE t.tag_name = '_Master' AND t.application_id = " + iApplicationID +
					   " AND p.name = '_ReadLocationCategory' AND SUBSTRING(lc.category_name, 1, 1) != '_'";

			foreach (IDataReader reader in Execute())
			{
				yield return DAOReaderBase.GetInteger(reader, "obj_id");
			}
		}

		public IEnumerable<int> GetApplicationIDsByCategory(int iCategoryID)
		{
			// This is the reverse lookup from a category to applications, and it does not join
			// location_category. An application granted an underscore-named category is therefore
			// still returned here, although GetCategoryIDsByApplication would exclude that
			// category.
			m_strSQL = "SELECT t.application_id FROM tag t " +
					   "JOIN tag_privileges tp ON tp.tag_id = t.tag_id " +
					   "JOIN privilege p ON p.privilege_id = tp.privilege_id " +
					   "JOIN tag_privileges_obj tpo ON tpo.tag_id = tp.tag_id AND tpo.privilege_id = tp.privilege_id " +
					   "WHERE t.tag_name = '_Master'" +
					   " AND p.name = '_ReadLocationCategory' AND tpo.obj_id = " + iCategoryID;

			foreach (IDataReader reader in Execute())
			{
				yield return DAOReaderBase.GetInteger(reader, "application_id");
			}
		}
	}
}
