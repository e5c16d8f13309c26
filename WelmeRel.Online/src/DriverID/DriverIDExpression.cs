/*
 * Decides, one gate message at a time, whether a vehicle user has a driver logged in, using the
 * driver ID carried in one configured message field. The driver can also be the vehicle's default
 * driver when no ID arrives. Evaluate compares the incoming ID with the login kept in CustomState
 * as "driverID<tab>trackInfoID" and takes one of four paths: forced logout, logout on change, stay
 * logged in, or new login. m_TryLoadUserByDriverID resolves an ID to a user and fills the driver
 * fields, and Resolve hands those fields to notifiers as template variables. Live logins also look
 * at DriverIDStatusWriter rows so that one driver is not logged into two vehicles.
 */
using Privitix.Text;
using System.Collections.Generic;
using Privitix.Reflection;
using NLog;
using System;
using WelmeRel.Online.Event;
using WelmeRel.Online.DriverID.DAO;
using WelmeRel.Online.Message;
using WelmeRel.Online.VirtualTrack;
using Privitix.Directory;
using WelmeRel.Online.Directory.Net;
using Privitix.DAO;

namespace WelmeRel.Online.DriverID
{
    /// <summary>
    /// Represents an expression that evaluates driver ID messages.
    /// </summary>
    [Loadable(Installable = true, Description="Expression evaluating incoming driver ID message records")]
    public class DriverIDExpression : MessageEventExpression
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Built on first read of SupportedVariables and then reused.
        /// </summary>
        private List<TemplateVariable> m_lstSupportedVariables = null;

        /// <summary>
        /// Vehicle user ID recorded on the last successful load, or -1 after a reset; compared with
        /// a driver's status row in the assignment checks.
        /// </summary>
        private int m_iVehicleUserID = -1;
        /// <summary>
        /// Manual only when Evaluate chose the default driver, Auto otherwise and after every
        /// reset; Resolve exposes it as its integer value under LOGIN_KIND.
        /// </summary>
        private VirtualTrackKind m_LoginKind = VirtualTrackKind.Auto; 

        /// <summary>
        /// The driver fields below are filled by m_TryLoadUserByDriverID on success, cleared by
        /// m_ResetDriver, and read by Resolve.
        /// </summary>
        private int m_iDriverUserID = -1;
        private string m_strDriverID = null;
        private string m_strDriverName = null;
        private string m_strDriverUsername = null;
        private string m_strDriverDescription = null;
        /// <summary>
        /// Last ID the device actually sent after zero filtering; m_ResetDriver does not clear it.
        /// While it is set, non-live evaluation never falls back to the default driver.
        /// </summary>
        private string m_strLastKnownDeviceSignalDriverID = null;

        /// <summary>
        /// Cached loaded driver, so a repeated ID with the same user ID or the same driver ID skips
        /// the directory lookup.
        /// </summary>
        private User m_driverUser = null;

        /// <summary>
        /// ID whose last lookup failed, or null after a successful load; Evaluate uses it so a run
        /// of unknown IDs marks the evaluator dirty only once.
        /// </summary>
        private string _LastUnknownDriverID = null;

        /// <summary>
        /// Constructs a new object.
        /// </summary>
        public DriverIDExpression()
        {
            SetDaoObject(new DriverIDExpressionDAO());
        }

        /// <summary>
        /// Gets the name of this expression.
        /// </summary>
        public override string Name
        {
            get { return "Driver ID Login"; }
        }

        /// <summary>
        /// Gets the control file path of this expression.
        /// </summary>
        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/DriverID/DriverIDExpressionControl.ascx"; }
        }

        /// <summary>
        /// Gets the DAO that this expression uses.
        /// </summary>
        public DriverIDExpressionDAO DAO
        {
            get { return (DriverIDExpressionDAO) DaoBaseObject; }
        }

        /// <summary>
        /// Gets or sets whether to stay logged in even after receiving another driver ID.
        /// </summary>
        public bool StayLoggedIn
        {
            // Stored in the DAO, so the setting persists with the expression and forms part of
            // GetHashCode.
            get { return DAO.StayLoggedIn; }
            set { DAO.StayLoggedIn = value; }
        }

        /// <summary>
        /// Gets or sets whether to accept zero driver IDs.
        /// </summary>
        public bool AcceptZero
        {
            // When false, an ID that parses as integer zero ("0", "000") is treated as no ID at
            // all.
            get { return DAO.AcceptZero; }
            set { DAO.AcceptZero = value; }
        }

        /// <summary>
        /// Returns true because this expression supports history.
        /// </summary>
        public override bool SupportHistory
        {
            get { return true; }
        }

        
        /// <summary>
        /// Evaluates the specified uncategorized ID message.
        /// </summary>
        /// <param name="gmToProcess">The incoming message.</param>
        /// <returns>True if currently logged into a driver, false otherwise.</returns>
        public override bool Evaluate(GateMessage gmToProcess)
        {
            // Stays false unless a login or a continuing login is confirmed below; users flagged
            // as drivers are never evaluated.
            bool bMatch = false;
            if (Context.User.IsDriver)
            {
                return bMatch;
            }

            string strDriverID = null;

            // The state is written at login as "driverID<tab>trackInfoID" and cleared to null at
            // logout. For example, "A17<tab>905" gives last ID "A17" and 905. Any other token
            // count counts as no login.
            string[] astrTokens = (CustomState != null) ? CustomState.Split('\t') : null;

            string strLastDriverID = (astrTokens != null && astrTokens.Length == 2) ? astrTokens[0] : null;
            // Named as a child user ID, but it holds the track info ID stored at login. Comparing
            // it with the current track info ID detects that the vehicle moved on to a new track.
            int iLastChildUserID = (astrTokens != null && astrTokens.Length == 2) ? Convert.ToInt32(astrTokens[1]) : 0;

            GateMessageRecord gmrToProcess = gmToProcess.GetRecordByMessageField(MessageFieldID);
            // A missing record or null data both yield a null ID.
            strDriverID =  gmrToProcess != null && gmrToProcess.RecordData != null && gmrToProcess.RecordData.Data != null ? gmrToProcess.RecordData.Data.ToString() : null;

            int i = -1;
            if(AcceptZero == false && int.TryParse(strDriverID, out i) && i == 0  )
            {
                strDriverID = null;
            }

            if( strDriverID != null )
            {
                // Only a real signal updates this; the "__" default-driver IDs made below never
                // reach it.
                m_strLastKnownDeviceSignalDriverID = strDriverID;
            }

            int iParentUserID = 0;

            // Default-driver fallback: no usable ID arrived, the vehicle has a default driver, and
            // the stored login is absent, empty (zero not accepted) or was itself a default-driver
            // login with the "__" prefix.
            if ((strDriverID == null||(AcceptZero==false && strDriverID == ""))
                && Context.User.DefaultDriverUserID > 0 
                && (strLastDriverID == null
                    || strLastDriverID.StartsWith("__")
                    || AcceptZero==false && strLastDriverID == ""))
            {
                // In replay, a device that has sent a real driver ID suppresses the default
                // driver, so the empty branch leaves strDriverID null.
                if (!string.IsNullOrEmpty(m_strLastKnownDeviceSignalDriverID)
                    && !Context.Evaluator.RuleContext.LiveMessage)
                {
                    ; 
                }
                else
                {
                    // Finds which vehicle the default driver is currently assigned to. Virtual
                    // post-processing asks its own context, and live messages read the status
                    // table, where 0 means unassigned.
                    if (!Context.Evaluator.RuleContext.LiveMessage)
                    {
                        VirtualPostProcessContext virtualVtx = Context.Evaluator.RuleContext as VirtualPostProcessContext;
                        if (virtualVtx != null)
                        {
                            iParentUserID = virtualVtx.GetParentUserByChildUser(Context.User.DefaultDriverUserID);    
                        }
                    }
                    else
                    {
                        iParentUserID = DriverIDStatusWriter.GetParent(Context.User.DefaultDriverUserID);
                    }
                    

                    if (iParentUserID > 0 && iParentUserID != ((GateUser)Context.User).ID)
                    {
                        ;

                        // the user we are about to auto log in is already logged
                        // into another track (to avoid double login)
                    }
                    else
                    {
                        // The "__" prefix marks a user ID rather than a card ID. A default driver
                        // 42 becomes "__42", which m_TryLoadUserByDriverID parses back to user 42.
                        strDriverID = "__" + Context.User.DefaultDriverUserID;
                        m_LoginKind = VirtualTrackKind.Manual;
                    }
                }
            }

            // History evaluation keeps no CustomState and never returns true; it only loads the
            // driver for variables or resets and marks the evaluator dirty.
            if (Context.Evaluator.RuleContext.IsHistory)
            {
                if (string.IsNullOrEmpty(strDriverID) || !m_TryLoadUserByDriverID(strDriverID))
                {
                    m_ResetDriver();
                    m_driverUser = null;
                    Context.Evaluator.Dirty("DriverIDExpression.UnknownDriverID");
                }
            }
            else
            {
                // Each live evaluation re-checks the configuration, so a driver ID expression used
                // as an end expression throws instead of evaluating.
                if (Context.Evaluator.HasEndExpression
                    && Context.Evaluator.Expressions.Exists(x => x is DriverIDExpression && x.IsEndExpression))
                {
                    throw new DriverIDEndExpressionException("Driver ID expression can not be used as an end expresson.");
                }

                bool bEndExpressionMatch = false;
                if (Context.Evaluator.HasEndExpression)
                {
                    bEndExpressionMatch = Context.Evaluator.EvaluateEndExpressions(gmToProcess);
                }

                // Forced logout. The stored driver is reloaded first so that its variables are
                // still current for the end notification, and then the state is cleared.
                if (bEndExpressionMatch || gmToProcess.Falsify)
                {
                    if (!string.IsNullOrEmpty(strLastDriverID))
                    {
                        if (m_TryLoadUserByDriverID(strLastDriverID))
                        {
                            UpdateCustomState(null);
                            bMatch = false;
                            // A falsified message logs out quietly without marking the evaluator
                            // dirty.
                            if (bEndExpressionMatch && !gmToProcess.Falsify)
                            {
                                Context.Evaluator.Dirty("DriverIDExpression.EndExpression");
                            }

                            // clear the saveChangesOnly records owned by current gate
                            // user that had orginally caused logging in of driver
                            ClearOwnSaveChangesOnlyRecord(gmToProcess);
                        }
                        else
                        {
                            m_ResetDriver();
                            UpdateCustomState(null);
                            m_driverUser = null;
                            Context.Evaluator.Dirty("DriverIDExpression.UnknownDriverID");
                        }
                    }
                }
                else if (
                    (!string.IsNullOrEmpty(strDriverID) && !string.IsNullOrEmpty(strLastDriverID)
                        && string.Compare(strDriverID, strLastDriverID, StringComparison.InvariantCultureIgnoreCase) != 0)
                     || (!StayLoggedIn && iLastChildUserID != Context.User.LifeTrackRecorder.TrackInfo.ID && iLastChildUserID != 0))
                {
                    // Logout on change. For example, a stored "A17" and an incoming "B22" log out
                    // A17 with its variables loaded. The state is cleared, so the ReEvaluate call
                    // below finds no stored login and takes the new-login path for B22.
                    if (m_TryLoadUserByDriverID(strLastDriverID))
                    {
                        UpdateCustomState( null);
                        m_CheckMultipleAssignments();

                        //check if we staled beyond a midnight, if we did we need to reNotify
                        if (m_CheckAutoLogoutSameOnNewDay(iLastChildUserID,gmToProcess))
                        {
                            // When this clears the vehicle's own change-only record, the incoming
                            // ID is dropped so no ReEvaluate follows.
                            strDriverID=null;
                        }

                        bMatch = false;
                        Context.Evaluator.Dirty("DriverIDExpression.Logout");
                        if (!string.IsNullOrEmpty(strDriverID))
                        {
                            // Runs only when a different ID is waiting to be logged in; a track
                            // change alone just logs out.
                            Context.Evaluator.ReEvaluate();
                        }
                    }
                    else
                    {
                        m_ResetDriver();
                        UpdateCustomState(null);
                        m_driverUser = null;
                        Context.Evaluator.Dirty("DriverIDExpression.UnknownDriverID");
                    }
                }
                else if (
                    (string.IsNullOrEmpty(strDriverID) && !string.IsNullOrEmpty(strLastDriverID))
                    || (!string.IsNullOrEmpty(strDriverID) && !string.IsNullOrEmpty(strLastDriverID) && string.Compare(strDriverID, strLastDriverID, StringComparison.InvariantCultureIgnoreCase) == 0)
                    || (StayLoggedIn && iLastChildUserID != Context.User.LifeTrackRecorder.TrackInfo.ID && iLastChildUserID != 0))
                {
                    // Continuing login: the stored driver is reloaded and the message matches, so
                    // the evaluator stays active. This covers no new ID, the same ID
                    // (case-insensitive), or a track change when StayLoggedIn is set.
                    if (m_TryLoadUserByDriverID(strLastDriverID))
                    {
                        bMatch = true;
                    }
                    else
                    {
                        m_ResetDriver();
                        UpdateCustomState(null);
                        // When the stored driver can no longer be loaded, any running
                        // end-expression evaluation is also finished for this vehicle.
                        if (Context.Evaluator.HasEndExpression && !bEndExpressionMatch)
                        {
                            EventExpressionEvaluator.Finish(Context.Evaluator.ID, Context.User);
                        }
                        m_driverUser = null;

                        Context.Evaluator.Dirty("DriverIDExpression.UnknownDriverID");
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(strDriverID))
                    {
                        // Taken before the load, which sets or clears the field. A failure right
                        // after a known driver marks the evaluator dirty once; later unknown IDs
                        // leave it alone.
                        string lastUnknownDriverIDBackup = _LastUnknownDriverID;

                        if (m_TryLoadUserByDriverID(strDriverID))
                        {
                            // The current track info ID is stored with the ID so a later track
                            // change can trigger logout when StayLoggedIn is off.
                            UpdateCustomState(strDriverID + "\t" + Context.User.LifeTrackRecorder.TrackInfo.ID);
                            // Runs after the state is written, so the driver is first logged in
                            // here and then ended on any other vehicle.
                            m_CheckMultipleAssignments();

                            bMatch = true;
                            Context.Evaluator.Dirty("DriverIDExpression.Login");
                        }
                        else if (lastUnknownDriverIDBackup == null)
                        {
                            m_ResetDriver();
                            UpdateCustomState(null);
                            m_driverUser = null;
                            Context.Evaluator.Dirty("DriverIDExpression.UnknownDriverID");
                        }
                    }
                }
            }

            return bMatch;
        }

        private bool ClearOwnSaveChangesOnlyRecord(GateMessage gmToProcess)
        {
            // Returns true only when the latest stored record for the field, for the message's
            // user, is a change-only record. In that case it writes an empty value for the same
            // field through the context.
            if (MessageField.HasValue)
            {
                GateMessageRecordLatest gmrl = GateMessageRecordLatest.GetRecordLatest(gmToProcess.UserID);
                GateMessageRecord gmr = gmrl.FindRecord(MessageField.Value);

                if (gmr != null && gmr.SaveChangesOnly)
                {
                    ((IGateMessageRecordWriter)Context).AddRecord(GateMessageRecord.NewRecord(MessageField.Value,String.Empty, true));
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Clears every field that Resolve reads, so variables fall back to -1, null and Auto.
        /// </summary>
        private void m_ResetDriver()
        {
            m_LoginKind = VirtualTrackKind.Auto;

            m_iVehicleUserID = -1;

            m_iDriverUserID = -1;
            m_strDriverID = null;
            m_strDriverName = null;
            m_strDriverUsername = null;
            m_strDriverDescription = null;

            m_driverUser = null;
        }

        private bool m_TryLoadUserByDriverID(string strDriverID)
        {
            // Any exception during lookup, such as a failed user load, is caught, records the ID
            // as unknown and returns false.
            bool bLoad = true;
            try
            {
                int iUserID = 0;
                // Only a "__" prefix followed by an integer yields a user ID. "__abc" keeps
                // iUserID at 0 and is looked up as an ordinary driver ID.
                if (strDriverID.StartsWith("__") && int.TryParse(strDriverID.Substring(2), out iUserID)) { }

                if (iUserID > 0 && (m_driverUser == null || iUserID != m_driverUser.ID))
                {
                    GateUser guChild = Context.Evaluator.RuleContext.ChildGateUser;
                    // A user ID is refused when the rule context already has a different child
                    // user, or when it is not this vehicle's default driver.
                    if (guChild != null && guChild.ID != iUserID)
                    {
                        bLoad = false;
                    }
                    else if (Context.User.DefaultDriverUserID != iUserID)
                    {
                        bLoad = false;
                    }
                    else if (guChild == null)
                    {
                        // With no child user yet, the driver is loaded as a GateUser and becomes
                        // the context's child. Otherwise the child already matches, and a plain
                        // User is loaded.
                        m_driverUser = new GateUser();
                        m_driverUser.LoadByID(iUserID);

                        Context.Evaluator.RuleContext.SetChildGateUser(m_driverUser as GateUser);
                    }
                    else
                    {
                        m_driverUser = new User();
                        m_driverUser.LoadByID(iUserID);
                    }
                }
                else if (iUserID == 0 && (m_driverUser == null || string.Compare(m_driverUser.DriverID, strDriverID, StringComparison.InvariantCultureIgnoreCase) != 0))
                {

                    // Card-style IDs must match a "driver_id" value in the user data store for
                    // this application before the user is loaded.
                    UserDataBag udb = UserDataStore.GetInstance().FindMatch(Context.Evaluator.ApplicationID, "driver_id", strDriverID);
                    if (udb == null)
                    {
                        _LastUnknownDriverID = strDriverID;
                        bLoad = false;
                    }
                    else
                    {
                        GateUser guChild = Context.Evaluator.RuleContext.ChildGateUser;
                        // A child user that is already set and has a different driver ID blocks
                        // this load, so only one driver per rule context.
                        if (guChild != null && string.Compare(guChild.DriverID, strDriverID, StringComparison.InvariantCultureIgnoreCase) != 0)
                        {
                            bLoad = false;
                        }
                        else
                        {
                            m_driverUser = new GateUser();
                            m_driverUser.LoadByDriverID(strDriverID, Context.Evaluator.ApplicationID);
                            Context.Evaluator.RuleContext.SetChildGateUser(m_driverUser as GateUser);
                        }
                    }
                }

                if (bLoad)
                {
                    _LastUnknownDriverID = null;

                    // The vehicle ID is captured here so the assignment checks can compare status
                    // rows against this vehicle.
                    m_iVehicleUserID = Context.User.ID;

                    m_iDriverUserID = m_driverUser.ID;
                    m_strDriverID = m_driverUser.DriverID;
                    m_strDriverName = m_driverUser.Name;
                    m_strDriverUsername = m_driverUser.Username;
                    m_strDriverDescription = m_driverUser.Description;
                }
            }
            catch
            {
                _LastUnknownDriverID = strDriverID;
                bLoad = false;
            }

            return bLoad;
        }

        private void m_CheckMultipleAssignments()
        {
           // Live only. When the status table shows this driver under another vehicle, that
           // vehicle's evaluation is finished and an empty record is added for it, which ends the
           // duplicate login there.
           if (Context.Evaluator.RuleContext.LiveMessage)
           {
               
                int iParentUserID = DriverIDStatusWriter.GetParent(m_iDriverUserID);
                if (iParentUserID > 0 && iParentUserID != m_iVehicleUserID)
                {
                    GateUser parentUser = new GateUser();
                    try
                    {
                    parentUser.LoadByID(iParentUserID);
                    }
                    catch (Privitix.Directory.DAO.UserNotFoundException)
                    {
                    	// cleanup
                        DriverIDStatusWriter writer = new DriverIDStatusWriter();
                        // The other vehicle no longer exists, so its status row is deleted;
                        // parentUser keeps whatever ID the failed load left.
                        writer.LoadByParentUserID(iParentUserID);
                        writer.Remove();
                        writer.Update();
                    }
                    
                    if (parentUser.ID > 0)
                    {
                        EventExpressionEvaluator.Finish(Context.Evaluator.ID, parentUser);

                        EventExpressionEvaluator.AddRecord(Context.Evaluator.ID, parentUser, GateMessageRecord.NewRecord(MessageField.Value,String.Empty, true));

                    }
                }
            }
        }
        /// <summary>
        /// Returns true only for a live, non-StayLoggedIn track change where the driver's status
        /// row still points at this vehicle and its own change-only record was cleared.
        /// </summary>
        private bool m_CheckAutoLogoutSameOnNewDay(int iPrevTrackInfoID, GateMessage gmToProcess)
        {
            if (!StayLoggedIn && iPrevTrackInfoID != Context.User.LifeTrackRecorder.TrackInfo.ID
                && iPrevTrackInfoID != 0)
            {
                if (Context.Evaluator.RuleContext.LiveMessage)
                {
                    int iParentUserID = DriverIDStatusWriter.GetParent(m_iDriverUserID);
                    if (iParentUserID > 0 && iParentUserID == m_iVehicleUserID)
                    {
                        return ClearOwnSaveChangesOnlyRecord(gmToProcess);
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// Resets the ID expression.
        /// </summary>
        public override void Reset()
        {
            m_ResetDriver();

            UpdateCustomState(null);
        }

        /// <summary>
        /// Gets the supported variables templates.
        /// </summary>
        public override List<TemplateVariable> SupportedVariables
        {
            get
            {
                // Values are empty placeholders; Resolve supplies the current values.
                if (m_lstSupportedVariables == null)
                {
                    m_lstSupportedVariables = new List<TemplateVariable>();
                    m_lstSupportedVariables.Add(new TemplateVariable("DRIVER_USER_ID", string.Empty, typeof(string)));
                    m_lstSupportedVariables.Add(new TemplateVariable("DRIVER_ID", string.Empty, typeof(string)));
                    m_lstSupportedVariables.Add(new TemplateVariable("DRIVER_NAME", string.Empty, typeof(string)));
                    m_lstSupportedVariables.Add(new TemplateVariable("DRIVER_USERNAME", string.Empty, typeof(string)));
                    m_lstSupportedVariables.Add(new TemplateVariable("DRIVER_DESCRIPTION", string.Empty, typeof(string)));
                    m_lstSupportedVariables.Add(new TemplateVariable("LOGIN_KIND", string.Empty, typeof(string)));
                }
                return m_lstSupportedVariables;
            }
        }



        /// <summary>
        /// Resolves a variable template.
        /// </summary>
        /// <param name="p">The template parser.</param>        
        /// <param name="strVariable">The name of the variable.</param>
        /// <returns>The resolved template variable if the variable is supported, otherwise null.</returns>
        public override TemplateVariable Resolve(TemplateParser p, string strVariable)
        {
            TemplateVariable tv = null;
            if (string.Compare(strVariable, "DRIVER_USER_ID", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Gives "-1" when no driver is loaded; the notifier treats that as no driver.
                tv = new TemplateVariable(strVariable, m_iDriverUserID.ToString(), typeof(string));
            }
            else if (string.Compare(strVariable, "DRIVER_ID", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                tv = new TemplateVariable(strVariable, m_strDriverID, typeof(string));
            }
            else if (string.Compare(strVariable, "DRIVER_NAME", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                tv = new TemplateVariable(strVariable, m_strDriverName, typeof(string));
            }
            else if (string.Compare(strVariable, "DRIVER_USERNAME", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                tv = new TemplateVariable(strVariable, m_strDriverUsername, typeof(string));
            }
            else if (string.Compare(strVariable, "DRIVER_DESCRIPTION", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                tv = new TemplateVariable(strVariable, m_strDriverDescription, typeof(string));
            }
            else if (string.Compare(strVariable, "LOGIN_KIND", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Sent as the enum's integer so the notifier can convert it back with
                // Convert.ToInt32.
                tv = new TemplateVariable(strVariable, ((int)m_LoginKind).ToString(), typeof(string));
            }

            return tv;
        }

        /// <summary>
        /// Returns the hash code of this expression.
        /// </summary>        
        /// <returns>The hash code of this expression.</returns>
        public override int GetHashCode()
        {
            // Built only from the configuration values, so two expressions set up the same way
            // share a hash code regardless of their login state.
            return MessageFieldID.GetHashCode() ^ StayLoggedIn.GetHashCode() ^ AcceptZero.GetHashCode();
        }

        /// <summary>
        /// Exports the contents of this object to an XML writer.
        /// </summary>
        /// <param name="writer">Writer to export to.</param>
        /// <param name="context">The export context.</param>
        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);

            // Only StayLoggedIn is written beyond the base data; import reads the same name back.
            writer.WriteValue("StayLoggedIn", StayLoggedIn);
        }

        /// <summary>
        /// Imports the contents of this object from an XML node.
        /// </summary>
        /// <param name="node">The node to import from.</param>
        /// <param name="context">The import context.</param>
        public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            StayLoggedIn = node.ReadValue<bool>("StayLoggedIn");
        }

        /// <summary>
        /// Validates the configuration of this expression.
        /// </summary>
        /// <returns>Validation errors.</returns>
        public override IEnumerable<Privitix.Validation.ValidationError> Validate()
        {
            // Validation yields lazily: the end-expression error comes first, then every base
            // error.
            if (IsEndExpression)
            {
                yield return new Privitix.Validation.ValidationError("EXPRESSION_EVALUATOR_DRIVER_ID_END_EXPRESSION", Privitix.Validation.Severity.Error);
            }

            foreach (var valError in base.Validate())
            {
                yield return valError;
            }
        }
    }
}
