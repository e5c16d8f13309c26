/*
 * Hooks the accumulator feature into the NMEA service application. While the plugin runs, each
 * newly authenticated connection gets its own AccumulatorManager loaded with that user's
 * accumulators, which is started and stored on the connection under the key "AccumulatorManager".
 * On disconnect the same key is looked up to stop it. OnStart and OnStop attach and detach the two
 * handlers on the application singleton. Upgrade from an older version moves accumulators whose
 * type belongs to another application onto the same-named type of the user's original application.
 */
using System;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online.Directory.Service;
using WelmeRel.Online.Message;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.Net;
using NLog;


namespace WelmeRel.Online.Accumulator
{
    /// <summary>
    /// Plugin for the Accumulator functionality.
    /// </summary>
    [LoadableAttribute(Installable = true, Description = "Accumulator plugin")]
    public class AccumulatorService : ServicePlugin
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region Service Initialization
        protected override void OnStart()
        {
            GateApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
            app.Disconnected += this.nmeaApp_Disconnected;
            app.NewAuthenticatedConnection += this.nmeaApp_NewAuthenticatedConnection;
        }

        protected override void OnStop()
        {
            GateApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
            app.NewAuthenticatedConnection -= this.nmeaApp_NewAuthenticatedConnection;
            app.Disconnected -= this.nmeaApp_Disconnected;
        }

        #endregion Service Initialization
        #region Install/Upgrade Methods

        /// <inheritdoc />
        public override void Install(LoadableType typeInfo)
        {
            base.Install(typeInfo);
            Enabled = true;
            Update();
        }

        /// <inheritdoc />
        public override void Upgrade(LoadableType typeInfo)
        {
            base.Upgrade(typeInfo);

            // Version parsing throws if OldVersion is null or not dotted numbers, which ends the
            // upgrade before any migration.
            Version oldVersion = new Version(typeInfo.OldVersion);
            Version upgradeOnlineVersion = new Version("4.0.0.1455");

            // The migration runs only when upgrading from a version below this fixed one; later
            // upgrades skip it.
            if (oldVersion < upgradeOnlineVersion)
            {
                m_ensureAccumulatorsAreInOriginalApplication();
            }
        }

        private void m_ensureAccumulatorsAreInOriginalApplication()
        {
            WelmeRel.Online.Directory.GateUserReader reader = new Directory.GateUserReader();
            AccumulatorReader accReader = new AccumulatorReader();

            foreach (WelmeRel.Online.Directory.GateUserBag user in reader.GetAllUsers())
            {
                foreach (Accumulator existingAccumulator in accReader.GetByUserID(user.Id))
                {
                    // A type with ApplicationID 0 is left alone. Example: original application 3
                    // and type in application 5 leads to a lookup of the same-named type in
                    // application 3.
                    if (existingAccumulator.Type.ApplicationID != user.OriginalApplicationID && existingAccumulator.Type.ApplicationID != 0)
                    {
                        AccumulatorType newAccType = new AccumulatorType();
                        try
                        {
                            // A NotFoundException from this lookup or from the writer is caught
                            // below and logged. That accumulator keeps its old type, and the loop
                            // goes on with the next one.
                            newAccType.LoadByNameAndApplication(existingAccumulator.Type.Name, user.OriginalApplicationID);

                            AccumulatorWriter accWriter = new AccumulatorWriter();
                            // The accumulator is rewritten through a separate AccumulatorWriter
                            // loaded by ID, changing only its type ID.
                            accWriter.LoadByID(existingAccumulator.ID);
                            accWriter.AccumulatorTypeID = newAccType.ID;
                            accWriter.Update();
                        }
                        catch (Privitix.DAO.NotFoundException nfe)
                        {
                            m_nlog.ErrorException(string.Format("Accumulator of type {0} was not found in application {1} during upgrade", existingAccumulator.Type.Name, user.OriginalApplicationID), nfe);
                        }
                    }
                }
            } // foreach user
        }

        #endregion Install/Upgrade Methods
        #region Service event handling methods

        private void nmeaApp_NewAuthenticatedConnection(GateApplication service,
            NmeaListener nmeaListener, NmeaConnection nmeaConn)
        {
            try
            {
                AccumulatorManager acc = new AccumulatorManager();
                acc.LoadByUserID(nmeaConn.GateUser.ID);
                // Users with no accumulators get no manager stored, so the disconnect handler
                // finds null and does nothing.
                if (acc.Accumulators.Count > 0)
                {
                    acc.Start(nmeaConn);
                    // This key must match the one read in nmeaApp_Disconnected, or the
                    // accumulators are never stopped.
                    nmeaConn.SetCustomObject("AccumulatorManager", acc);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so it does not reach the application that
                // raised the event.
                m_nlog.ErrorException(string.Format("Error starting AccumulatorManager for {0}", nmeaConn), ex);
            }
        }

        private void nmeaApp_Disconnected(GateApplication service, NmeaListener nmeaListern, NmeaConnection nmeaConn)
        {
            try
            {
                // The as cast gives null when nothing, or something other than a manager, is
                // stored under the key.
                AccumulatorManager acc = nmeaConn.GetCustomObject("AccumulatorManager") as AccumulatorManager;
                if (acc != null)
                {
                    acc.Stop(nmeaConn);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(string.Format("Error stopping AccumulatorManager for {0}", nmeaConn), ex);
            }
        }


        #endregion Service event handling methods
    }
}
