using System;  
using System.Collections.Generic;
using Privitix.Map.DAO;
using Privitix.DAO;
using Privitix;
using Privitix.ObjectEvent;
using Privitix.Serialization;
using Privitix.Templating;

namespace Privitix.Map
{
    [Serialize]
    public class MapLib : EventPublishingBOItem, ITemplate
    {

        public MapLib( MapLibDAOSQL daoObj )
        {
            SetDaoObject( daoObj );
        }

        public MapLib()
        {
            SetDaoObject( MapDAOFactory.GetDAOFactory().GetMapLibDAO() );
        }

        [Serialize("id")]
        public override int ID
        {
            get
            {
                return base.ID;
            }
        }

        /// <summary>
        /// The map library Name
        /// </summary>
        [ Serialize ]
        public string Name
        {
            get { return m_mapDao.Name; }
            set { m_mapDao.Name = value; }
        }

        /// <summary>
        /// Add the MapData object to the library at the zoom level
        /// </summary>
        /// <param name="mapData"></param>
        /// <param name="iZoomLevel"></param>
        public void AddMapData( MapData mapData, int iZoomLevel )
        {
            // A new map must be stored first so it has an ID to link to the zoom level.
            if ( mapData.IsNew ) mapData.Update();
            m_mapDao.AddMapData( mapData.ID, iZoomLevel );
        }

        /// <summary>
        /// Removes all zoom levels which point to the given Map Data
        /// </summary>
        /// <param name="mapData"></param>
        public void RemoveMapData( MapData mapData ) { m_mapDao.RemoveMapData( mapData.ID ); }

        /// <summary>
        /// Removes all gaps between zoom levels, starting at 1
        /// Example:
        /// 1->1_1
        /// 2->1_2
        /// 5->5_1
        /// becomes:
        /// 1->1_1
        /// 2->1_2
        /// 3->5_1
        /// </summary>
        public void ResolveMissingZoomLevels()
        {
            // The dictionary will be sorted on the key, which is the zoom level
            SortedDictionary<int, MapData> zoomMap = new SortedDictionary<int, MapData>();
            // Duplicate zoom levels would make Add throw before anything is cleared, leaving the
            // library unchanged.
            foreach ( MapDataZoom mapDataZoom in MapDataZoom )
            {
                zoomMap.Add( mapDataZoom.Zoom, mapDataZoom.MapData );
            }

            // Clearing must come after the snapshot, because MapDataZoom reads from the same data
            // object that is being cleared.
            ClearMapLib();

            // Zoom levels restart at 1 in ascending order of the old levels, so levels 2, 5 and 9
            // become 1, 2 and 3.
            int iCurrentZoom = 1;
            foreach ( MapData mapData in zoomMap.Values )
            {
                AddMapData( mapData, iCurrentZoom++ );
            }
        }

        /// <summary>
        /// Removes all zoom levels from the map library
        /// </summary>
        public void ClearMapLib() { m_mapDao.ClearMapLib(); }

        public MapData GetMapDataByZoomLevel( int iZoomLevel )
        {
            // Returns null when no map data sits at that zoom level.
            MapData retVal = null;
            MapDataDAOSQL mapDataDao = m_mapDao.GetMapDataByZoomLevel( iZoomLevel );
            if ( mapDataDao != null )
            {
                retVal = new MapData( mapDataDao );
            }
            return retVal;
        }

        /// <summary>
        /// Return the number of zoom levels in this library
        /// </summary>
        public int CurrentZoomLevel
        {
            get { return m_mapDao.CurrentZoomLevel; }
        }

        /// <summary>
        /// The map datas of this library with their zoom levels
        /// </summary>
        [Serialize]
        public IEnumerable<MapDataZoom> MapDataZoom
        {
            get
            {
                foreach ( KeyValuePair<MapDataDAOSQL,int> pair in m_mapDao.MapDataZoom )
                {
                    // Each pair becomes a fresh MapData over the same data object, not a copy.
                    MapDataZoom mapDataZoom = new MapDataZoom();
                    mapDataZoom.MapData = new MapData( pair.Key );
                    mapDataZoom.Zoom = pair.Value;
                    yield return mapDataZoom;
                }
            }
        }

        private MapLibDAOSQL m_mapDao
        {
            get
            {
                return ( MapLibDAOSQL ) DaoBaseObject;
            }
        }

        #region ITemplate Implementation

        public void ExportObjectDataXML( TemplateXmlWriter writer, TemplateExportContext context )
        {
            
        }

        public void ImportObjectDataXML( TemplateXmlNode node, TemplateImportContext context )
        {
           
        }

        #endregion
    }

    
    /// <summary>
    /// A Map Data Zoom structure. This structure holds information about a zoom level for a map data
    /// in a map library
    /// </summary>
    [Serialize]
    public struct MapDataZoom
    {
        [Serialize]
        public int Zoom;
        [Serialize]
        public MapData MapData;
        public MapDataZoom( MapData mapData, int iZoom)
        {
            this.Zoom = iZoom;
            this.MapData = mapData;
        }
    }

    /// <summary>
    /// This is used by CachedCollection to hold key/value pair for the list view
    /// </summary>
    public class MapLibBag : IBORepresentation
    {
        private int m_iID;
        private string m_strName;
        public MapLibBag( int iID, string strName )
        {
            m_iID = iID;
            m_strName = strName;
        }

        #region IBORepresentation Members

        public int ID
        {
            get
            {
                return m_iID;
            }
        }

        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        public string Description
        {
            get
            {
                return m_strName;
            }
        }

        public Type RepresentingBOType
        {
            get
            {
                return typeof( MapLib );
            }
        }

        #endregion
    }
}
