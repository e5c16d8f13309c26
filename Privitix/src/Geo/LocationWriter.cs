/*
 * Loads, saves, removes and user-associates locations by delegating each call to a single
 * LocationWriterDAOSQL. That DAO is created on first use and kept for the writer's lifetime.
 * Because the DAO is shared, the state loaded by LoadByID is what LocationID and
 * LocationCategoryID then report. A LocationCategoryID that is set stays in place for later calls
 * on the same writer.
 */
using Privitix.ObjectEvent;
using Privitix.Geo.DAO;

namespace Privitix.Geo
{
    public class LocationWriter
    {
        LocationWriterDAOSQL m_DAO;

        public Location Save(Location location)
        {
            // Passes category 0 when none is given; the DAO decides what 0 means.
            return Save(location, 0);
        }

        public Location Save(Location location, int iCategoryID)
        {
            return this.DAO.Save(location, iCategoryID);
        }

        public int LocationID
        {
            get { return this.DAO.LocationID; }
        }

        public int LocationCategoryID
        {
            set { this.DAO.LocationCategoryID = value; }
            get { return this.DAO.LocationCategoryID; }
        }

        public void LoadByID(int iLocationID)
        {
            this.DAO.LoadByID(iLocationID);
        }

        public void Remove(long iLocationID)
        {
            this.DAO.Remove(iLocationID);
        }

        public void AssociateToUser(Location location, int iUserID)
        {
            this.DAO.AssociateToUser(location, iUserID);
        }

        public void ClearAssociatedLocations(int iUserID)
        {
            this.DAO.ClearAssociatedLocations(iUserID);
        }

        protected virtual LocationWriterDAOSQL DAO
        {
            get {
                // Creates the DAO lazily, so constructing a writer does no DAO work. Every later
                // call reuses this instance.
                if (m_DAO == null)
                {
                    m_DAO = new LocationWriterDAOSQL();
                }
                return m_DAO;
            }
        }
    }
}
