using System;
using WelmeRel.Reporting.v3;

namespace WelmeRel.PointsOfInterest.Export
{
    /// <summary>
    /// The system queries of the categories and of the points of interest with their category.
    /// Each query writer is keyed by a fixed GUID, so installing again updates the same query.
    /// </summary>
    public partial class PointOfInterestSystemQuery
    {
        /// <summary>
        /// Registers the query listing every category. It takes no parameters.
        /// </summary>
        private void m_InstallPOICategories()
        {
            string strSQL = @"SELECT 
  c.location_category_id AS CategoryID, 
  c.category_name AS Name, 
  c.application_id AS ApplicationID, 
  c.icon_src AS Icon 
FROM location_category c";

            WelmeRel.Reporting.v3.Query.QueryTexts queryTexts = new WelmeRel.Reporting.v3.Query.QueryTexts(strSQL);
            SystemQuery sysQuery = new WelmeRel.Reporting.v3.SystemQuery(-1, "PointOfInterestCategories", queryTexts, new WelmeRel.Reporting.v3.QueryReportSqlParameter[0], false);

            // Keep this GUID unchanged: it is what ties a new install to the query already stored.
            QueryWriter writer = new WelmeRel.Reporting.v3.QueryWriter(sysQuery, new Guid("{6F0B3A52-2C1E-4D8B-9A47-3E5D0C81B7F4}"));
            writer.Update();
        }

        private void m_InstallPOI2()
        {
            // The inner join drops locations whose category row is missing. The LEFT JOIN keeps
            // locations without an import reference, with CustomID and ApplicationGuid null. Only
            // named locations are listed.
            string strSQL = @"SELECT 
  l.location_id AS LocationID, 
  l.lon AS Longitude, 
  l.lat AS Latitude, 
  l.point_of_interest AS Name, 
  l.description AS Description, 
  l.location_category_id AS CategoryID, 
  c.category_name AS CategoryName, 
  c.application_id AS ApplicationID, 
  r.custom_id AS CustomID,
  r.application_guid AS ApplicationGuid
FROM location l 
JOIN location_category c ON c.location_category_id = l.location_category_id 
LEFT JOIN import_ref r ON r.ref_id = l.location_id AND r.ref_bo_type = 'Privitix.Geo.Location'
WHERE l.point_of_interest IS NOT NULL";

            WelmeRel.Reporting.v3.Query.QueryTexts queryTexts = new WelmeRel.Reporting.v3.Query.QueryTexts(strSQL);
            SystemQuery sysQuery = new WelmeRel.Reporting.v3.SystemQuery(-1, "PointsOfInterestWithCategory", queryTexts, new WelmeRel.Reporting.v3.QueryReportSqlParameter[0], false);

            QueryWriter writer = new WelmeRel.Reporting.v3.QueryWriter(sysQuery, new Guid("{A3C7E915-58D2-4B60-8F1E-0B9D24C6E37A}"));
            writer.Update();
        }
    }
}
