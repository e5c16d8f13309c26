/*
 * Outcome of reverse geocoding several positions: one flat list of locations plus a map whose
 * entry i lists the indexes into that list for requested position i. For example, two positions
 * yielding two locations and one location give the map [[0,1],[2]], and GetLocations(1) returns
 * just the third location.
 */
using System.Collections.Generic;
using Privitix.Serialization;

namespace Privitix.Geo.Geocoding
{

    /// <summary>
    /// Reverse geocoding result
    /// </summary>
    [Serialize("reverseGeocodeResult")]
    public struct ReverseGeocodeResult
    {

        int m_iNumRequested;
        string m_strGeocoderProviderSource;
        List<Location> m_lstLocations;
        List<List<int>> m_map;
        string m_strStatus;


        public ReverseGeocodeResult(List<Location> lstLocations, int iNumRequested, string strGeocoderProviderSource, string strStatus, List<List<int>> map)
        {
            m_iNumRequested = iNumRequested;
            m_strGeocoderProviderSource = strGeocoderProviderSource;
            m_lstLocations = lstLocations;
            m_strStatus = strStatus;
            m_map = map;
        }

        /// <summary>
        /// Builds a map of NumRequested empty lists so GetLocations works for each requested index;
        /// a zero or negative count leaves the map empty.
        /// </summary>
        public ReverseGeocodeResult(List<Location> lstLocations, int iNumRequested, string strGeocoderProviderSource, string strStatus) : this(lstLocations, iNumRequested, strGeocoderProviderSource, strStatus, null) 
        {
            if (m_map == null)
            {
                m_map = new List<List<int>>();
                for (int i = 0; i < iNumRequested; i++)
                {
                    m_map.Add(new List<int>());
                }
            }
        }

        [Serialize(Name="numRequested")]
        public int NumRequested 
        {
            get { return m_iNumRequested; }
        }

        [Serialize(Name="status")]
        public string Status 
        {
            get { return m_strStatus; }
        }

        [Serialize(Name="gcProviderSource")]
        public string GeocoderProviderSource 
        {
            get { return m_strGeocoderProviderSource; }
        }

        [Serialize(Name="locations")]
        public List<Location> Locations 
        {
            get { return m_lstLocations; }
        }

        [Serialize("resultMap")]
        public List<List<int>> ResultMap 
        {
            get { return m_map; }
        }

        public List<Location> GetLocations(int posIndex)
        {
            List<Location> locs = new List<Location>();

            // posIndex must be below the map's count; a default-constructed struct has a null map.
            foreach (int index in m_map[posIndex])
            {
                locs.Add(m_lstLocations[index]);
            }
            
            return locs;
        }
    }
}
