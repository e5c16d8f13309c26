/*
 * Serves area searches over the web: a client starts a search, polls for its results and can
 * cancel it, and it can also list event rules and earlier queries. AreaSearchFacade does the work
 * for each call. StartSearch writes the query to the database, then sends the server a command
 * carrying only the new query id. PollSearchResults reads back the progress and any matches newer
 * than the id the client already holds, and turns the data rows into the serialisable Match and
 * SearchResults types. Every facade method calls GetSession(appId) before anything else.
 */
using System;
using System.Collections.Generic;

using System.Web;
using Privitix.Directory;
using Privitix.Web;
using Privitix.Web.Services;
using WelmeRel.AreaSearch.DAO;
using WelmeRel.AreaSearch.Security;
using WelmeRel.Client;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net.Tcp;
using Privitix.Nmea;
using Privitix.Nmea.Command;

using WelmeRel.AreaSearch.Command;

namespace WelmeRel.AreaSearch.Web.Service
{
    /// <summary>
    /// Client-side form of one search hit. Export writes it with the Privitix serializer, so only
    /// members marked Serialize reach the JSON.
    /// </summary>
    [Privitix.Serialization.Serialize]
    public class Match : Jayrock.Json.Conversion.IJsonExportable
    {
        [Privitix.Serialization.Serialize]
        public int ResultId { get { return resultId; } set { resultId = value; } }

        [Privitix.Serialization.Serialize]
        public int TrackInfoId { get { return trackInfoId; } set { trackInfoId = value; } }

        [Privitix.Serialization.Serialize]
        public int UserId { get { return userId; } set { userId = value; } }

        [Privitix.Serialization.Serialize]
        public string VehicleName { get { return vehicleName; } set { vehicleName = value; } }

        [Privitix.Serialization.Serialize]
        public string UserName { get { return userName; } set { userName = value; } }

        [Privitix.Serialization.Serialize]
        public DateTime StartTime { get { return timeStart; } set { timeStart = value; } }

        [Privitix.Serialization.Serialize]
        public DateTime EndTime { get { return timeEnd; } set { timeEnd = value; } }

        #region IJsonExportable Members

        public void Export(Jayrock.Json.Conversion.ExportContext context, Jayrock.Json.JsonWriter writer)
        {
            Privitix.Serialization.Json.Serialize(this, writer);
        }

        #endregion

        #region Private fields
        private int resultId;
        private int trackInfoId;
        private int userId;
        private string vehicleName;
        private string userName;
        private DateTime timeStart;
        private DateTime timeEnd;
        #endregion
    }


    /// <summary>
    /// Reply to one poll: search progress, end, abort and error flags, the highest result id seen
    /// so far, and the new matches.
    /// </summary>
    [Privitix.Serialization.Serialize]
    public class SearchResults
    {
        [Privitix.Serialization.Serialize]
        public int ProgressPercent { get { return iPercent; } set { iPercent = value; } }

        [Privitix.Serialization.Serialize]
        public bool EndOfData { get { return bEndOfData; } set { bEndOfData = value; } }

        [Privitix.Serialization.Serialize]
        public bool Aborted { get { return bAborted; } set { bAborted = value; } }

        [Privitix.Serialization.Serialize]
        public string ErrorMessage { get { return sErrorMessage; } set { sErrorMessage = value; } }

        [Privitix.Serialization.Serialize]
        public int LatestResultId { get { return iLatestResultId; } set { iLatestResultId = value; } }

        [Privitix.Serialization.Serialize]        
        public Match[] Matches { get { return matches; } set { matches = value; } }


        private int iPercent;
        private bool bEndOfData;
        private bool bAborted;
        private string sErrorMessage;
        private int iLatestResultId;
        private Match[] matches;
    }
    /// <summary>
    /// Id and name of one event expression evaluator, as returned by GetEventRules.
    /// </summary>
    [Privitix.Serialization.Serialize]
    public class EventRule
    {
        #region Public properties

        [Privitix.Serialization.Serialize]
        public int Id { get { return id; } set { id = value; } }

        [Privitix.Serialization.Serialize]
        public string Name { get { return name; } set { name = value; } }

        #endregion


        #region Private fields

        private int id;
        private string name;

        #endregion
    }

    /// <summary>
    /// Constructs the _AreaSearchStartSearch command that will be sent to the server to tell it to run a search.
    /// </summary>
    public class AreaSearchStartSearchBuilder : FRCMD
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iQueryId">The id of the query. See <see cref="AreaSearchWriter"/>.</param>
        public AreaSearchStartSearchBuilder(int iQueryId)
            : base(null, "_AreaSearchStartSearch", Privitix.Nmea.ParameterType.Nmea, 0, null)
        {
            // Only the query id goes into the command; the search criteria stay in the database
            // row written by AreaSearchWriter.AddQuery.
            AddSentence(new FRVAL("QueryId", iQueryId));
        }
    
    }


    /// <summary>
    /// Provides access to the Area Search Web service.
    /// This class is used by the Json services to start area searchs, check status on running searchs and get the result.
    /// </summary>
    public class AreaSearchFacade : ServiceFacadeBase
    {
        /// <summary>
        /// The method is an iterator (yield return), so nothing in it, GetSession included, runs
        /// until the caller starts enumerating the result.
        /// </summary>
        public IEnumerable<EventRule> GetEventRules(int appId)
        {
            GetSession(appId);

            EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
            
            // The application comes from the current session, not from the appId argument
            // directly.
            foreach (EventExpressionEvaluator eval in reader.GetByApplication(Session.CurrentSession.ApplicationID))
            {
                EventRule rule = new EventRule();
                rule.Id = eval.ID;
                rule.Name = eval.Name;
                yield return rule;
            }
        }
        public int StartSearch(int appId, AreaSearchQuery query)
        {
            GetSession(appId);

            // AppId and UserId are overwritten from the session, so any values the client put in
            // the query are ignored.
            query.AppId = Session.CurrentSession.ApplicationID;
            query.UserId = Session.CurrentSession.UserID;

            // The privilege checks run before the insert and before the server is contacted.
            AreaSearchAuthorize.CheckAreaSearchPrivilege();
            AreaSearchAuthorize.CheckViewPrivilege(query.ViewId);
            
            // Start by inserting a new area query into database
            AreaSearchWriter write = new AreaSearchWriter();
            // AddQuery returns the new query id, which is both sent to the server and returned to
            // the client for later PollSearchResults calls.
            int queryId = write.AddQuery(query);

            // Construct a _AreaSearchStartSearch-command that is containing the newly created queryId
            AreaSearchStartSearchBuilder builder = new AreaSearchStartSearchBuilder(queryId);

            // Send the command off to the server
            WelmeRelClientTrust client = new WelmeRelClientTrust();
            // A trusted connection is opened, used for one command and closed on each call; the
            // command's reply is not read.
            client.ConnectTrusted();
            GenericCmd cmd = client.CmdToServer(builder);
            client.Disconnect();

            // return the search id
            return queryId;
        }

        /// <summary>
        /// Get the latest queries specific to given view for this user.
        /// </summary>
        /// <param name="iViewId"></param>
        /// <returns></returns>
        public IEnumerable<AreaSearchQuery> GetOldQueries(int appId, int iViewId)
        {
            GetSession(appId);

            AreaSearchAuthorize.CheckAreaSearchPrivilege();
            AreaSearchAuthorize.CheckViewPrivilege(iViewId);

            AreaSearchReader read = new AreaSearchReader();
            // Returns the user's earlier queries for this view, filtered by appId, view and the
            // session user id.
            return read.GetUserViewQueries(appId, iViewId, Session.CurrentSession.UserID);
        }

        /// <summary>
        /// Asks the query for new results. 
        /// </summary>
        /// <param name="iQueryId">The id of the query.</param>
        /// <param name="iLatestResultId">The latest result id that the client has got.</param>
        /// <returns></returns>
        public SearchResults PollSearchResults(int appId, int iQueryId, int iLatestResultId)
        {
            GetSession(appId);

            AreaSearchReader read = new AreaSearchReader();
            AreaSearchAuthorize.CheckAreaSearchPrivilege();

            // The query is loaded first because its owner, application and view are what the
            // following checks compare against the current session.
            AreaSearchQuery query = read.GetQuery(iQueryId);
            AreaSearchAuthorize.CheckUserId(query.UserId);
            AreaSearchAuthorize.CheckAppId(query.AppId);
            AreaSearchAuthorize.CheckViewPrivilege(query.ViewId);


            bool bEndOfData;
            int iPercent;
            bool bAborted;
            string sErrorMessage;

            // One read gives both the matches after iLatestResultId and the search status through
            // the out parameters.
            IEnumerable<AreaSearchDAO.Match> enumer = read.GetSearchResults(iQueryId, iLatestResultId, out iPercent, out bEndOfData, out bAborted, out sErrorMessage);
            SearchResults results = new SearchResults();
            results.EndOfData = bEndOfData;
            results.Aborted = bAborted;
            // Starts at the client's own latest id so that a poll with no new rows hands the same
            // id back.
            results.LatestResultId = iLatestResultId;
            results.ProgressPercent = iPercent;
            results.ErrorMessage = sErrorMessage;

            List<Match> matches = new List<Match>();
            foreach (AreaSearchDAO.Match m in enumer)
            {
                Match gepMatch = new Match();
                gepMatch.ResultId = m.ResultId;
                gepMatch.VehicleName = m.VehicleName;
                gepMatch.UserName = m.UserName;
                gepMatch.UserId = m.UserId;
                gepMatch.TrackInfoId = m.TrackInfoId;
                gepMatch.StartTime = m.StartTime;
                gepMatch.EndTime = m.EndTime;

                matches.Add(gepMatch);
                // Keeps the largest ResultId: with the client sending 10 and rows 11, 14, 12
                // coming back, LatestResultId ends as 14, and the client sends 14 on its next
                // poll.
                if (gepMatch.ResultId > results.LatestResultId)
                    results.LatestResultId = gepMatch.ResultId;
            }

            // Matches is always an array, empty when no new rows came back.
            results.Matches = matches.ToArray();

            return results;
      
        }

        public void CancelSearches(int appId)
        {
            GetSession(appId);
            // CancelUserAppSearches takes no arguments, so this method does not choose which
            // searches are stopped.
            AreaSearchCanceller.CancelUserAppSearches();

        }

        #region Private properties

        protected override int GetSessionID
        {
            get
            {
                // Reads the session id from the cookie of the current HTTP request, so this needs
                // HttpContext.Current to be set.
                return SessionCookie.Get(HttpContext.Current).SessionID;
            }
        }

        #endregion
    }


}
