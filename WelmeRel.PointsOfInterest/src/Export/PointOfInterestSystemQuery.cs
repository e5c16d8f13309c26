/*
 * Registers a stored report query that lists every location with a point-of-interest name,
 * together with its import reference, as an installable plugin that depends on SystemQuery.
 * Install runs three setup steps in a fixed order. Upgrade reruns only the steps whose version
 * threshold the previously installed version is at or below.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Directory.Security;
using WelmeRel.Reporting.v3;

namespace WelmeRel.PointsOfInterest.Export
{
    [LoadableAttribute(Installable = true)]
    public partial class PointOfInterestSystemQuery : ILoadable
    {
        #region Methods
        
        /// <summary>
        /// Gets all the dependencies of this POI plugin.
        /// </summary>
        public List<Type> Dependencies
        {
            get
            {
                // A new list is built on every read, so a caller can change it without affecting
                // later reads.
                List<Type> lstDependedTypes = new List<Type>();
                lstDependedTypes.Add(typeof(WelmeRel.Reporting.v3.SystemQuery));

                return lstDependedTypes;
            }
        }

        public void Install(LoadableType loadableType)
        {
            this.m_InstallPOICategories();
            this.m_InstallPOI();
            this.m_InstallPOI2();
        }

        public void Upgrade(LoadableType loadableType)
        {
            if(new Version(loadableType.OldVersion) <= new Version("4.0.0.4091"))
            {
                this.m_InstallPOI();
            }

            if(new Version(loadableType.OldVersion) <= new Version("3.0.0.3039"))
            {
                this.m_InstallPOICategories();
            }

            if (new Version(loadableType.OldVersion) <= new Version("4.0.0.4091"))
            {
                this.m_InstallPOI2();
            }
        }

        private void m_InstallPOI()
        {
            // The left join keeps locations that were never imported, and for them the CustomID
            // and ApplicationGuid columns come back null.
            string strSQL = @"SELECT 
  l.location_id AS LocationID, 
  l.lon AS Longitude, 
  l.lat AS Latitude, 
  l.point_of_interest AS Name, 
  l.description AS Description, 
  l.location_category_id AS CategoryID, 
  r.custom_id AS CustomID,
  r.application_guid AS ApplicationGuid
FROM location l 
LEFT JOIN import_ref r ON r.ref_id = l.location_id AND r.ref_bo_type = 'Privitix.Geo.Location'
WHERE l.point_of_interest IS NOT NULL";

            
            WelmeRel.Reporting.v3.Query.QueryTexts queryTexts = new WelmeRel.Reporting.v3.Query.QueryTexts(strSQL);
            SystemQuery sysQuery = new WelmeRel.Reporting.v3.SystemQuery(-1, "PointsOfInterest", queryTexts, new WelmeRel.Reporting.v3.QueryReportSqlParameter[0], false);

            // The writer is given the same fixed GUID on install and on every upgrade.
            QueryWriter writer = new WelmeRel.Reporting.v3.QueryWriter(sysQuery, new Guid("{218B4F83-5974-4dc0-AF66-CB5D4BF44EE1}"));
            writer.Update();
        }

        public void Load(LoadableType loadableType)
        {
            
        }

        #endregion
    }
}
