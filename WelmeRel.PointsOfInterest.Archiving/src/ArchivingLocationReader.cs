/*
 * Lists the locations in the given categories that the given archiving rule still has to export,
 * by handing the query to a SQL data-access object that the constructor installs as the base
 * reader's DaoBaseObject.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Geo.DAO;
using WelmeRel.PointsOfInterest.Archiving.DAO;
using Privitix.Geo;

namespace WelmeRel.PointsOfInterest.Archiving
{
    public class ArchivingLocationReader : BOReaderBase
    {
        public ArchivingLocationReader()
        {
            DaoBaseObject = new ArchivingLocationReaderDAOSQL();
        }

        public IEnumerable<Location> GetLocations(int[] iCategoryID, int iArchivingRuleID)
        {
            return DAO.GetLocations(iCategoryID, iArchivingRuleID);
        }

        protected virtual ArchivingLocationReaderDAOSQL DAO
        {
            get
            {
                return (ArchivingLocationReaderDAOSQL)DaoBaseObject;
            }
        }
    }
}
