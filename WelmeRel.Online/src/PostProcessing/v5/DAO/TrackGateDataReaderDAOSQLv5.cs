/*
 * Builds optional WHERE fragments for v5 reader queries. Each starts with AND so it appends to an
 * existing condition, and an empty string means no filter.
 */
using System;


using Privitix.Geo;
using Privitix.DAO;

namespace WelmeRel.Online.PostProcessing.v5.DAO
{
    public abstract class TrackGateDataReaderDAOSQLv5 : WelmeRel.Online.PostProcessing.DAO.TrackGateDataReaderDAOSQL
    {
        protected string GetStartDateWhereStatement(DateTime dtUtcStart, string strFieldName)
        {
            // DateTime.MinValue here, and MaxValue below, mean no bound on that side.
            if (dtUtcStart != DateTime.MinValue)
                return "AND " + strFieldName + " >= " + BuildDateTimeString(dtUtcStart);
                
            return string.Empty;
        }

        protected string GetEndDateWhereStatement(DateTime dtUtcEnd, string strFieldName)
        {
            if (dtUtcEnd != DateTime.MaxValue)
                return "AND " + strFieldName + " <= " + BuildDateTimeString(dtUtcEnd);
            
            return string.Empty;
        }

        protected string GetValidWhereStatement(bool bValid, string strFieldName)
        {
            // False adds no filter rather than selecting invalid points.
            if (bValid)
                return "AND " + strFieldName + " = 1";

            return string.Empty;
        }
    }	
}
