/*
 * Exposes per-user accumulators for one application session: looking them up by type name or ID,
 * creating them, and reading or correcting their values at given times. Each public method first
 * resolves the caller's session with GetSession and asserts user-level access. By-user methods
 * check the passed user ID up front. By-ID methods first load the accumulator, so they can check
 * access against its stored UserID. Writes run inside an AutoTransaction that commits only when
 * every step succeeds. Creation also sends an initiate command, either in-process or over a TCP
 * client.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Functional.Linq;
using Privitix.Web.Services;
using WelmeRel.Client;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Accumulator.Command;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Net.Direct;
using NLog;
namespace WelmeRel.Online.Services.Directory
{
	public class AccumulatorFacade : ServiceFacadeBase
	{
        /// <summary>
        /// Session id fixed at construction; the GetSessionID override hands it to the base class,
        /// which GetSession relies on.
        /// </summary>
        readonly int _iSessionID;

        public AccumulatorFacade(int iSessionID)
        {
            this._iSessionID = iSessionID;
        }
        protected override int GetSessionID
        {
            get { return _iSessionID; }
        }

        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
        public Accumulator.Accumulator GetAccumulator(int iApplicationID, int iUserID,  string strName )
        {
            Session currSession = GetSession(iApplicationID);
            // Check if session is in same session as target user
            currSession.AssertUserLevelAccess( iUserID );
          
            AccumulatorType accType = new AccumulatorType();
            // The type is resolved per application, so the same name can map to different types in
            // different applications.
            accType.LoadByNameAndApplication( strName, iApplicationID );

            AccumulatorManager am = new AccumulatorManager();
            // All of the user's accumulators are loaded, and the one whose type matches is then
            // picked by type ID.
            am.LoadByUserID( iUserID );
            return am.GetAccumulator( accType.ID );
        }


        public IEnumerable<Accumulator.Accumulator> GetAccumulators( int iApplicationID, int iUserID )
        {
            Session currSession = GetSession(iApplicationID);
            // Check if session is in same session as target user
            currSession.AssertUserLevelAccess(iUserID);

            AccumulatorManager am = new AccumulatorManager();
            am.LoadByUserID(iUserID);
            // The result is materialized with ToList before it is returned.
            return am.Accumulators.ToList();            
        }

        public void CreateAccumulator( int iApplicationID, int iUserID, string strName, double dblInitialValue, DateTime dtTime )
        {
            Session currSession = GetSession(iApplicationID);
            // Check if session is in same session as target user
            currSession.AssertUserLevelAccess(iUserID);
            Accumulator.Accumulator acc = null;

            // The duplicate check and the creation share one transaction, so the check and the
            // insert commit together or not at all.
            using ( AutoTransaction tran = new AutoTransaction() )
            {
                AccumulatorType accType = new AccumulatorType();
                accType.LoadByNameAndApplication(strName, iApplicationID);

                AccumulatorManager am = new AccumulatorManager();
                am.LoadByUserID(iUserID);
                acc = am.GetAccumulator(accType.ID);
                if (acc != null)
                {
                    // A second accumulator of the same type for the same user is refused with a
                    // plain Exception naming the type.
                    throw new Exception(string.Format("{0} already exists for user", strName));
                }
                acc = accType.CreateAccumulatorForUser( iUserID );
                // Without Commit the transaction ends uncommitted when the using block exits, for
                // example when the duplicate check throws.
                tran.Commit();
            }

            // The initial value is sent only after the commit, so the command refers to an
            // accumulator row that has already been stored.
            if (acc != null)
            {
                if (GateApplication.IsService)
                {
                    // When running as the service, the initiate command is executed in-process
                    // rather than over the network.
                    WelmeRelClientDirect.Execute( new InitiateAccumulatorCmdBuilder(acc.ID, dblInitialValue,dtTime) );
                }
                else
                {
                    // No SA, no events, so connect to the socket and run commands                        
                    WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());                    
                    // Connects with the "TRUST" method under the current session's username and a
                    // null password; the command is sent and the client disconnected in sequence,
                    // with no try/finally around them.
                    client.Connect("TRUST", Session.CurrentSession.User.Username, null);
                    client.CmdToServer( new InitiateAccumulatorCmdBuilder( acc.ID, dblInitialValue, dtTime ) );                    
                    client.Disconnect();
                }
                
            }
        }

        public AccumulatorData GetAccumulatorValue( int iApplicationID, int iAccumulatorID, DateTime dtTime )
        {
            Session currSession = GetSession(iApplicationID);
            
            AccumulatorReader reader = new AccumulatorReader();
            
            // The accumulator is loaded before the access check because its owner is known only
            // after the lookup; an unknown ID gives NotFoundException.
            WelmeRel.Online.Accumulator.Accumulator acc = reader.GetID(iAccumulatorID);
            if (acc == null)
            {
                throw new NotFoundException("Accumulator ID: " + iAccumulatorID + " was not found");
            }
            currSession.AssertUserLevelAccess(acc.UserID);
            AccumulatorDataReader reader2 = new AccumulatorDataReader();
            return reader2.GetValue(iAccumulatorID, dtTime);
        }

        public AccumulatorData GetAccumulatorValueByName(int iAppID, int iUserID, string strAccumulatorName, DateTime dtTime)
        {
            Session currSession = GetSession(iAppID);
            currSession.AssertUserLevelAccess(iUserID);
            AccumulatorDataReader reader = new AccumulatorDataReader();
            // Unlike the ID-based readers, access is checked against the passed user, and the
            // accumulator is found by that user and name inside the reader.
            return reader.GetValue( iUserID, strAccumulatorName, dtTime );
        }


        public IEnumerable<AccumulatorData> GetAccumulatorValues(int iApplicationID, int iAccumulatorID, DateTime[] arrTime)
        {
            Session currSession = GetSession( iApplicationID );

            AccumulatorReader reader = new AccumulatorReader();
            WelmeRel.Online.Accumulator.Accumulator acc = reader.GetID(iAccumulatorID);
            if (acc == null)
            {
                throw new NotFoundException("Accumulator ID: " + iAccumulatorID + " was not found");
            }
            currSession.AssertUserLevelAccess(acc.UserID);
            AccumulatorDataReader reader2 = new AccumulatorDataReader();

            List<AccumulatorData> arrData = new List<AccumulatorData>();
            // One value is read per requested time, so the result keeps the order and length of
            // arrTime; an empty array gives an empty list.
            foreach (DateTime dtTime in arrTime)
            {            
                arrData.Add(reader2.GetValue(iAccumulatorID, dtTime));
            }
            
            return arrData;
        }

        // Gets the current data (last read and data) for all accumulators for a user
        public IEnumerable<AccumulatorData> GetLatestAccumulatorValues(int iApplicationID, int iUserID)
        {
            Session currSession = GetSession(iApplicationID);
            currSession.AssertUserLevelAccess(iUserID);

            List<AccumulatorData> data = new List<AccumulatorData>();
            // Each accumulator of the user contributes one entry, taken from its own
            // GetCurrentData.
            foreach (Accumulator.Accumulator acc in new AccumulatorReader().GetByUserID(iUserID).ToList())
            {                
                data.Add(acc.GetCurrentData());                
            }
            return data;
        }

        /// <summary>
        /// Gets the latest accumulator value
        /// </summary>
        public AccumulatorData GetLatestAccumulatorValue(int iApplicationID, int iAccumulatorID)
        {
            Session currSession = GetSession( iApplicationID );
            WelmeRel.Online.Accumulator.Accumulator acc = new AccumulatorReader().GetID(iAccumulatorID);
            if (acc == null)
            {
                throw new NotFoundException("Accumulator ID: " + iAccumulatorID + " was not found");
            }
            currSession.AssertUserLevelAccess( acc.UserID );
            // The value comes from the accumulator object itself, not from AccumulatorDataReader
            // as in the time-based reads.
            return acc.GetCurrentData();           
        }

      
        public void SetAccumulatorValue(int iApplicationID, int iAccumulatorID, double dblNewValue, DateTime dtTime)
        {
            Session currSession = GetSession(iApplicationID);

            using (AutoTransaction tran = new AutoTransaction())
            {                         
                AccumulatorReader reader = new AccumulatorReader();
                WelmeRel.Online.Accumulator.Accumulator acc = reader.GetID(iAccumulatorID);
                // The lookup, access check and correction sit in one transaction, so a failed
                // check leaves nothing committed.
                if (acc == null) throw new NotFoundException("Accumulator ID: " + iAccumulatorID + " was not found");  
              
                currSession.AssertUserLevelAccess( acc.UserID );

                // Correct applies the new value at dtTime; the change persists only through the
                // Commit that follows.
                acc.Correct(dblNewValue, dtTime);
                tran.Commit();
            }
        }
    }
}
