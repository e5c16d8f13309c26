/*
 * Exposes stored map libraries as business-object representations, read through a MapLibReaderDAO
 * that the constructor creates.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Map.DAO;

namespace Privitix.Map
{
    public class MapLibReader : BOReaderBase, IBORepresentationReader
    {
        public MapLibReader()
            : base()
        {
            DaoBaseObject = new MapLibReaderDAO();
        }
        public MapLibReaderDAO DAO { get { return (MapLibReaderDAO)DaoBaseObject; } }
        #region IBORepresentationReader Members
        IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
        {
            // Each map from GetMaps is cast to MapLibBag and yielded; as an iterator, nothing is
            // read until enumeration starts.
            foreach (MapLibBag mb in DAO.GetMaps())
            {
                yield return mb;
            }
        }
        #endregion

    }
}
