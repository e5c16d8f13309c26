/*
 * track_info_mod writer that adds nothing to the SQL base class; GetItemType always throws
 * NotImplementedException.
 */
using System;
using Privitix.DAO;

namespace WelmeRel.Online.PostProcessing.DAO
{
    public class TrackInfoModWriterDAOMySQL : TrackInfoModWriterDAOSQL
    {
        public TrackInfoModWriterDAOMySQL()
            : base()
        {  
        }
        protected override Type GetItemType()
        {
            throw new NotImplementedException("GetItemType() Not implemented");
        }
    }
}
