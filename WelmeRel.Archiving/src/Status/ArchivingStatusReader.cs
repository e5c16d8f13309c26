using System;
using System.Collections.Generic;
using WelmeRel.Archiving.Status.DAO;

namespace WelmeRel.Archiving.Status
{
    public class ArchivingStatusReader
    {
        /// <summary>
        /// The runs started from dtFrom (inclusive) to dtTo (exclusive), both UTC, the latest
        /// first.
        /// </summary>
        public IEnumerable<ArchivingStatus> GetRange(DateTime dtFrom, DateTime dtTo)
        {
            return new ArchivingStatusReaderDAO().GetRange(dtFrom, dtTo);
        }
    }
}
