/*
 * Searches map libraries: the constructor takes a search DAO from the shared factory, each Load
 * method fills that DAO, and MapLibs then wraps the loaded rows, so a Load call must come first.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Map.DAO;
using Privitix.Serialization;

namespace Privitix.Map
{
    [Serialize("Result_MapLib")]
    public class MapSearch : BOSearch
    {
        public MapSearch()
        {
            // If the factory getter returned null for an unsupported database type, this line
            // throws.
            SetDaoObject((MapSearchDAOSQL)MapDAOFactory.GetDAOFactory().GetMapSearchDAO());
        }

        public virtual void LoadAll()
        {
            m_mapSearchDao.LoadAll();
        }

        public virtual void LoadByIdArr(int[] iArrId)
        {
            m_mapSearchDao.LoadByIdArr(iArrId);
        }

        public virtual void LoadByMapDataId(int iMapDataId)
        {
            m_mapSearchDao.LoadByMapDataId(iMapDataId);
        }

        public virtual void LoadByMapDataIdArr(int[] iMapDataId)
        {
            m_mapSearchDao.LoadByMapDataIdArr(iMapDataId);
        }

        public virtual void LoadByApplication(int iAppId)
        {
            m_mapSearchDao.LoadByApplication(iAppId);
        }

        [Serialize]
        public virtual IEnumerable<MapLib> MapLibs
        {
            // Each enumeration makes new MapLib wrappers, one per loaded DAO entry.
            get
            {
                foreach (MapLibDAOSQL mlb in m_mapSearchDao.MapLibDao)
                {
                    yield return new MapLib(mlb);
                }
            }
        }

        #region Private members

        /// <summary>
        /// Casts the object set in the constructor.
        /// </summary>
        private MapSearchDAOSQL m_mapSearchDao { get { return (MapSearchDAOSQL)DaoBaseObject; } }
        #endregion

    }
}
