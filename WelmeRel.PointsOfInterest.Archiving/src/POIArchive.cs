/*
 * Identifies one exported location to the archiving export-state tracking. The location ID serves
 * as archive ID, revision is fixed at zero, and its full type name is what
 * ArchivingLocationReaderDAOSQL matches as item_type.
 */
using WelmeRel.Archiving.Archives;
using System;

namespace WelmeRel.PointsOfInterest.Archiving
{
    public class POIArchive : IArchive
    {
        private int _iLocationID;

        public POIArchive(int iLocationID)
        {
            _iLocationID = iLocationID;
        }

        #region IArchive Members

        public int ArchiveID
        {
            get
            {
                return _iLocationID;
            }
        }

        public int Revision
        {
            get
            {
                return 0;
            }
        }

        Type IArchive.GetType()
        {
            return this.GetType();
        }
        #endregion
    }
}
