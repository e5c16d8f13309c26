/*
 * MapData keeps its state in a MapDataDAOSQL data object and exposes that object's flat fields as
 * grouped values: sizes, datum, grid, projection and bounding box. Each getter builds a new value
 * from the fields, and each setter spreads a value back into them. CreateFromXML walks a map data
 * XML document with nested subtree readers and fills a fresh MapData through those same setters.
 * It then rejects the document unless bitmap, datum, bounding box and projection sections all
 * appeared. MapDataSearch sends its Load calls to a search data object and wraps each data object
 * that object lists in a MapData. Both classes set their data object once in the constructor and
 * reach it again by casting DaoBaseObject.
 */
using System;  
using Privitix.Map.DAO;
using Privitix.DAO;
using System;
using Privitix.Serialization;
using System.Collections.Generic;
using Privitix.Map.DAO;
using NLog;
using NLog.Fluent;

namespace Privitix.Map
{
    /// <summary>
    /// Apart from m_bIsNewGridSet, every value lives in the data object. Getters return new
    /// structs, so changing a returned Size changes nothing until it is assigned back.
    /// </summary>
    [Serialize]
    public class MapData : BOItem
    {
        /// <summary>
        /// Set once a Grid is assigned, so HasGrid is true before the data object itself records a
        /// grid.
        /// </summary>
        private bool m_bIsNewGridSet = false;

        /// <summary>
        /// Gets a data object from the factory and chains to the other constructor, so both paths
        /// store it through SetDaoObject.
        /// </summary>
        public MapData() 
            : this( MapDAOFactory.GetDAOFactory().GetMapDataDAO() )
        {
            // Nothing
        }

        /// <summary>
        /// MapDataSearch uses this constructor to wrap data objects that already exist. Two MapData
        /// built over one object share every field.
        /// </summary>
        public MapData( MapDataDAOSQL daoObj )
	    {
		    SetDaoObject( daoObj );
	    }

        /// <summary>
        /// The override only adds the "id" serialize name; the value comes from base.
        /// </summary>
        [Serialize("id")]
        public override int ID
        {
            get
            {
                return base.ID;
            }
        }

        [Serialize]
        public string Name
        {
            get { return m_mapDataDao.Name; }
            set { m_mapDataDao.Name = value; }
        }

        [Serialize]
        public bool HasGrid
        {
            get
            {
                // Either a grid assigned in this instance or one already stored counts; Grid
                // returns null when neither holds.
                return m_bIsNewGridSet || m_mapDataDao.HasGrid;
            }
        }

        public string XmlFilePath
        {
            get { return m_mapDataDao.XmlFilePath; }
            set { m_mapDataDao.XmlFilePath = value; }
        }

        [Serialize]
        public string VirtualPath
        {
            get { return m_mapDataDao.VirtualPath; }
            set { m_mapDataDao.VirtualPath = value; }
        }

        /// <summary>
        /// Width and height are kept as two fields. For example, assigning new Size(256, 128)
        /// writes 256 to TileWidth and 128 to TileHeight.
        /// </summary>
        [Serialize]
        public Size TileSize
        {
            get
            {
                return new Size(m_mapDataDao.TileWidth, m_mapDataDao.TileHeight);
            }
            set
            {
                m_mapDataDao.TileWidth = value.Width;
                m_mapDataDao.TileHeight = value.Height;
            }
        }

        /// <summary>
        /// Same pattern as TileSize, backed by TotalWidth and TotalHeight.
        /// </summary>
        [Serialize]
        public Size TotalSize
        {
            get
            {
                return new Size(m_mapDataDao.TotalWidth, m_mapDataDao.TotalHeight);
            }
            set
            {
                m_mapDataDao.TotalWidth = value.Width;
                m_mapDataDao.TotalHeight = value.Height;
            }
        }

        /// <summary>
        /// The datum is spread over ten fields, so changing one part means reading the whole Datum,
        /// altering it and assigning it back.
        /// </summary>
        [Serialize]
        public Map.Datum Datum
        {
            get
            {
                // Rotations are stored in the data object under the DatumRoot names but map to the
                // RotX, RotY and RotZ fields.
                return new Datum(m_mapDataDao.DatumName, m_mapDataDao.DatumSemiMajorAxis, m_mapDataDao.DatumE2, 
                    m_mapDataDao.DatumDeltaX, m_mapDataDao.DatumDeltaY, m_mapDataDao.DatumDeltaZ,
                    m_mapDataDao.DatumRootX, m_mapDataDao.DatumRootY, m_mapDataDao.DatumRootZ, m_mapDataDao.DatumScale);
            }
            // The setter copies all ten fields without checking them, so any value given is stored
            // as is.
            set
            {
                m_mapDataDao.DatumName = value.Name;
                m_mapDataDao.DatumSemiMajorAxis = value.SemiMajorAxis;
                m_mapDataDao.DatumE2 = value.E2;
                m_mapDataDao.DatumDeltaX = value.DeltaX;
                m_mapDataDao.DatumDeltaY = value.DeltaY;
                m_mapDataDao.DatumDeltaZ = value.DeltaZ;
                m_mapDataDao.DatumRootX = value.RotX;
                m_mapDataDao.DatumRootY = value.RotY;
                m_mapDataDao.DatumRootZ = value.RotZ;
                m_mapDataDao.DatumScale = value.Scale;
            }
        }

        /// <summary>
        /// Nullable, because a map may have no grid.
        /// </summary>
        [Serialize]
        public Map.Grid? Grid
        {
            get
            {
                // Without this check a default-filled grid would be returned for maps that never
                // had one.
                if ( !HasGrid ) return null;

                // The constructor receives false northing before false easting, and origin
                // longitude before latitude. The setter assigns the same fields in a different
                // order, which does not matter.
                return new Map.Grid(m_mapDataDao.GridName, m_mapDataDao.GridAlgorithId, m_mapDataDao.GridFalseNorthing, 
                    m_mapDataDao.GridFalseEasting, m_mapDataDao.GridOrigoLongitude, m_mapDataDao.GridOrigoLatitude, 
                    m_mapDataDao.GridLatitudeSp1, m_mapDataDao.GridLatitudeSp2, m_mapDataDao.GridScale);
            }
            set
            {
                // Assigning null throws on the cast, so the setter only accepts a grid value;
                // there is no way to clear a grid through it.
                m_mapDataDao.GridName = ( ( Map.Grid )value ).Name;
                m_mapDataDao.GridAlgorithId = ( ( Map.Grid )value ).AlgorithmId;
                m_mapDataDao.GridFalseEasting = ( ( Map.Grid )value ).FalseEasting;
                m_mapDataDao.GridFalseNorthing = ( ( Map.Grid )value ).FalseNorthing;
                m_mapDataDao.GridLatitudeSp1 = ( ( Map.Grid )value ).LatitudeSp1;
                m_mapDataDao.GridLatitudeSp2 = ( ( Map.Grid )value ).LatitudeSp2;
                m_mapDataDao.GridOrigoLatitude = ( ( Map.Grid )value ).OrigoLatitude;
                m_mapDataDao.GridOrigoLongitude = ( ( Map.Grid )value ).OrigoLongitude;
                m_mapDataDao.GridScale = ( ( Map.Grid )value ).Scale;

                // Nothing clears this flag, so once any grid has been assigned, HasGrid stays true
                // for the life of this instance.
                m_bIsNewGridSet = true;
            }
        }

        /// <summary>
        /// Eleven fields back the projection; the getter rebuilds it on every call.
        /// </summary>
        [Serialize]
        public Map.Projection Projection
        {
            get
            {
                // Arguments follow the constructor's order: type, origin easting and northing,
                // origin X and Y, then the derivative terms.
                return new Projection(m_mapDataDao.ProjectionType, m_mapDataDao.OrigoEasting, m_mapDataDao.OrigoNorthing,
                    m_mapDataDao.OrigoX, m_mapDataDao.OrigoY, m_mapDataDao.DeDx, m_mapDataDao.DeDy, m_mapDataDao.DnDx,
                    m_mapDataDao.DnDy, m_mapDataDao.DvDe, m_mapDataDao.DrDn);
            }
            set
            {
                m_mapDataDao.ProjectionType = value.Type;
                m_mapDataDao.OrigoEasting = value.OrigoEasting;
                m_mapDataDao.OrigoNorthing = value.OrigoNorthing;
                m_mapDataDao.OrigoX = value.OrigoX;
                m_mapDataDao.OrigoY = value.OrigoY ;
                m_mapDataDao.DeDx = value.DeDx ;
                m_mapDataDao.DeDy = value.DeDy ;
                m_mapDataDao.DnDx = value.DnDx ;
                m_mapDataDao.DnDy = value.DnDy ;
                m_mapDataDao.DvDe = value.DvDe ;
                m_mapDataDao.DrDn = value.DrDn;
            }
        }

        [Serialize]
        public Privitix.Geo.BoundingBox BoundingBox
        {
            get
            {
                // BoundingBox takes min and max easting first, then northing, matching MinX, MaxX,
                // MinY, MaxY in the setter.
                return new Geo.BoundingBox(m_mapDataDao.MinE, m_mapDataDao.MaxE, m_mapDataDao.MinN, m_mapDataDao.MaxN);
            }

            // X maps to easting and Y to northing. For example, MinX 10 and MaxY 60 are stored as
            // MinE 10 and MaxN 60.
            set
            {
                m_mapDataDao.MinE = value.MinX;
                m_mapDataDao.MaxE = value.MaxX;
                m_mapDataDao.MinN = value.MinY;
                m_mapDataDao.MaxN = value.MaxY;
            }
        }

        /// <summary>
        /// The query time stamp for this map data object. Copied from base.
        /// </summary>
        public override DateTime QueryUtcTimeStamp
        {
            get
            {
                return base.QueryUtcTimeStamp;
            }
        }

        /// <summary>
        /// Creates a new MapData object instance from MapData.xml file
        /// </summary>
        /// <param name="mapDataReader">The mapdata.xml reder</param>
        /// <returns>A MapData object instance</returns>
        public static MapData CreateFromXML(System.Xml.XmlReader mapDataReader)
        {
            // The grid and the name have no flag, so either may be missing from a valid document.
            bool bIsDatumSet = false;
            bool bIsProjectionSet = false;
            bool bIsBitmapSet = false;
            bool bIsBoundingBoxSet = false;

            // The map is only filled here; no Update call stores it.
            MapData retMap = new MapData();
            // The outer loop visits every node in document order but acts only on elements. Text,
            // whitespace and end tags fall through to the next Read.
            while (mapDataReader.Read())
            {
                if (mapDataReader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // Names are upper-cased before matching, so "TileSize" and "TILESIZE" both
                    // reach the same case.
                    switch (mapDataReader.Name.ToUpper())
                    {
                        // The root, id and metadata elements carry nothing read here, so Read
                        // simply moves into their children.
                        case "MAPDATA":
                            break;
                        case "NAME":
                            // Disposing the subtree reader at the end of the using block leaves
                            // the outer reader on the Name end tag. The next outer Read therefore
                            // continues after it.
                            using (System.Xml.XmlReader nameReader = mapDataReader.ReadSubtree())
                            {
                                // A new subtree reader starts in its initial state. This Read puts
                                // it on the Name element, which ReadElementContentAsString needs.
                                nameReader.Read();
                                retMap.Name = nameReader.ReadElementContentAsString().Trim();
                            }
                            break;
                        case "ID":
                            break;
                        case "METADATA":
                            break;
                        case "BITMAP":

                            // The flag is set when the Bitmap element is seen, even if it holds no
                            // TileSize or TotalSize.
                            bIsBitmapSet = true;
                            // A subtree reader bounds the inner loop to the bitmap element, so its
                            // EOF ends that loop without leaving the outer document.
                            System.Xml.XmlReader bitmapReader = mapDataReader.ReadSubtree();
                            // Every branch in this loop must move the reader forward, either with
                            // Read or by consuming content; otherwise EOF is never reached.
                            while (!bitmapReader.EOF)
                            {
                                if (bitmapReader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (bitmapReader.Name.ToUpper())
                                    {
                                        case "TILESIZE":
                                            System.Xml.XmlReader tileSizeReader = bitmapReader.ReadSubtree();
                                            Size tmpTileSize = new Size();
                                            // On its first pass the new reader has an empty name,
                                            // so the default Read moves it onto the TileSize
                                            // element.
                                            while (!tileSizeReader.EOF)
                                            {
                                                // These inner loops do not check the node type, so
                                                // whitespace and end tags fall to the default Read;
                                                // a width or height that is not an integer throws.
                                                switch (tileSizeReader.Name.ToUpper())
                                                {
                                                    case "WIDTH":
                                                        // ReadElementContentAsInt consumes the whole element
                                                        // including its end tag, so no extra Read follows
                                                        // it.
                                                        tmpTileSize.Width = tileSizeReader.ReadElementContentAsInt();
                                                        break;
                                                    case "HEIGHT":
                                                        tmpTileSize.Height = tileSizeReader.ReadElementContentAsInt();
                                                        break;
                                                    default:
                                                        tileSizeReader.Read();
                                                        break;
                                                }
                                            }
                                            // Missing width or height stays 0 in the size that is
                                            // stored.
                                            retMap.TileSize = tmpTileSize;
                                            break;

                                        case "TOTALSIZE":
                                            Size tmpTotalSize = new Size();
                                            System.Xml.XmlReader totalSizeReader = bitmapReader.ReadSubtree();
                                            while (!totalSizeReader.EOF)
                                            {
                                                switch (totalSizeReader.Name.ToUpper())
                                                {
                                                    case "WIDTH":
                                                        tmpTotalSize.Width = totalSizeReader.ReadElementContentAsInt();
                                                        break;
                                                    case "HEIGHT":
                                                        tmpTotalSize.Height = totalSizeReader.ReadElementContentAsInt();
                                                        break;
                                                    default:
                                                        totalSizeReader.Read();
                                                        break;
                                                }
                                            }
                                            // As with the tile size, a missing width or height is
                                            // stored as 0.
                                            retMap.TotalSize = tmpTotalSize;
                                            break;

                                        default:
                                            // An unknown child is skipped one node at a time, so
                                            // its own child elements are visited and may be logged
                                            // too.
                                            m_nlog.Warn("Unparsed XMLNode Name = {0}", bitmapReader.Name);
                                            bitmapReader.Read();
                                            break;
                                    }
                                }
                                else
                                {
                                    bitmapReader.Read();
                                }
                            }
                            break;

                        // Geo sets no flag of its own. A document passes only if Geo holds both a
                        // Datum and a BoundingBox.
                        case "GEO":
                            System.Xml.XmlReader geoReader = mapDataReader.ReadSubtree();
                            while (!geoReader.EOF)
                            {
                                if (geoReader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (geoReader.Name.ToUpper())
                                    {
                                        case "GRID":
                                            // The grid parser loops to EOF, so it is given its own
                                            // subtree; passing geoReader directly would swallow
                                            // the datum and bounding box after it.
                                            retMap.Grid = Privitix.Map.Grid.CreateFromXML(geoReader.ReadSubtree());
                                            break;
                                        case "DATUM":
                                            bIsDatumSet = true;
                                            // Like the grid, the datum parser gets its own
                                            // subtree, so it cannot read past the Datum element.
                                            retMap.Datum = Privitix.Map.Datum.CreateFromXML(geoReader.ReadSubtree());
                                            break;
                                        case "BOUNDINGBOX":
                                        
                                            bIsBoundingBoxSet = true;
                                            System.Xml.XmlReader boundingbox = geoReader.ReadSubtree();
                                            // Missing corners default to 0, so a box with only
                                            // some corners still counts as set.
                                            double MinE = 0, MinN = 0, MaxE = 0, MaxN = 0;
                                            while (!boundingbox.EOF)
                                            {
                                                if (boundingbox.NodeType == System.Xml.XmlNodeType.Element)
                                                {
                                                    switch(boundingbox.Name.ToUpper())
                                                    {
                                                        case "MINE":
                                                            // A corner that does not parse becomes 0 through
                                                            // m_readDouble instead of stopping the import.
                                                            MinE = m_readDouble(boundingbox);
                                                            break;
                                                        case "MINN":
                                                            MinN = m_readDouble(boundingbox);
                                                            break;
                                                        case "MAXE":
                                                            MaxE = m_readDouble(boundingbox);
                                                            break;
                                                        case "MAXN":
                                                            MaxN = m_readDouble(boundingbox);
                                                            break;
                                                        default:
                                                            boundingbox.Read();
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    boundingbox.Read();
                                                }
                                            }
                                            // Arguments go min and max easting, then min and max
                                            // northing, the order the BoundingBox getter uses. For
                                            // example, MinE 10, MaxE 20, MinN 50, MaxN 60 gives
                                            // new BoundingBox(10, 20, 50, 60).
                                            retMap.BoundingBox = new Geo.BoundingBox(MinE, MaxE, MinN, MaxN);
                                            break;
                                        default:
                                            m_nlog.Warn("Unparsed XMLNode Name = {0}", geoReader.Name);
                                            geoReader.Read();
                                            break;
                                    }

                                }
                                else
                                {
                                    geoReader.Read();
                                }
                            }
                            break;
                        case "PROJECTION":
                            bIsProjectionSet = true;
                            // Projection is read at the top level, beside Geo rather than inside
                            // it, and gets its own subtree.
                            retMap.Projection = Map.Projection.CreateFromXml(mapDataReader.ReadSubtree());
                            break;
                        default:
                            // Unknown top-level elements are only logged; the outer Read then
                            // descends into their children.
                            m_nlog.Warn("Unparsed XMLNode Name = {0}", mapDataReader.Name);
                            break;
                    }
                }
            }

            // All four flags must be set; a file without any of those sections is rejected as a
            // whole instead of returning a partial map.
            if ( !bIsBitmapSet || !bIsBoundingBoxSet || !bIsDatumSet || !bIsProjectionSet )
            {
                // A plain Exception is thrown, so callers can catch it only as a general
                // Exception.
                throw new Exception("MapData.xml is not in valid format. Check that you are using latest version of Gps Tools Studio");
            }

            return retMap;
        }

        /// <summary>
        /// Returns 0 when the element content is not a valid double.
        /// </summary>
        private static double m_readDouble(System.Xml.XmlReader reader)
        {
            double tmp = 0;
            // The empty catch takes every exception type. Content such as "abc", or any other
            // reader error, therefore yields 0.
            try
            {
                tmp = reader.ReadElementContentAsDouble();
            }
            catch
            {
                
            }
            return tmp;
        }

        /// <summary>
        /// The data object is always the MapDataDAOSQL supplied at construction; a different type
        /// would fail this cast.
        /// </summary>
        private MapDataDAOSQL m_mapDataDao
        {
            get
            {
                return ( MapDataDAOSQL )DaoBaseObject;
            }
        }

        /// <summary>
        /// The logger is static and shared by all instances; only CreateFromXML uses it, for
        /// warnings.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
	    /// A Size structure. 
	    /// </summary>
        [Serialize]
        public struct Size
        {
            [Serialize]
            public int Width;
            [Serialize]
            public int Height;

            /// <summary>
            /// new Size() gives a width and height of 0, which the XML parsers keep for any
            /// dimension they do not find.
            /// </summary>
            public Size(int w, int h)
            {
                Width = w;
                Height = h;
            }
        }

     }

    /// <summary>
    /// The search class fills its data object through the Load methods, then exposes the results
    /// through MapDatas.
    /// </summary>
    [Serialize]
    public class MapDataSearch : BOSearch
    {
        public MapDataSearch()
        {
            // The search data object comes from the same factory as MapData's default data object.
            SetDaoObject( MapDAOFactory.GetDAOFactory().GetMapDataSearchDAO() );
        }

        public virtual void LoadAllMapData()
        {
            // Each Load method only delegates, so what it selects and how it queries are decided
            // by the search data object.
            m_mapDataSearchDao.LoadAllMapData();
        }

        /// <summary>
        /// Load only map data that are not used by any map library
        /// </summary>
        public virtual void LoadOrphanMapData()
        {
            // Like LoadAllMapData, this only delegates to the search data object.
            m_mapDataSearchDao.LoadOrphanMapData();
        }

        public virtual void LoadUsedMapData()
        {
            // Also delegates; this selects the opposite set to LoadOrphanMapData.
            m_mapDataSearchDao.LoadUsedMapData();
        }

        /// <summary>
        /// Map datas that where loaded during the search
        /// </summary>
        [Serialize]
        public IEnumerable<MapData> MapDatas
        {
            get
            {
                // Each enumeration wraps the loaded data objects in new MapData instances, so
                // results reflect the last Load call.
                foreach ( MapDataDAOSQL mapDataDao in m_mapDataSearchDao.MapDatasDao )
                {
                    // Each yielded MapData wraps the loaded data object itself, so setting a
                    // property writes into that object.
                    yield return new MapData( mapDataDao );
                }
            }
        }

        private MapDataSearchDAOSQL m_mapDataSearchDao
        {
            get
            {
                // The cast holds because the constructor stored a MapDataSearchDAOSQL from the
                // factory.
                return ( MapDataSearchDAOSQL )DaoBaseObject;
            }
        }
    }
    
}
