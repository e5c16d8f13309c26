/*
 * Service facade that gives the script editor access to script apps and click scripts within one
 * application. Almost every public method follows the same order: get the Session for the
 * application id, check one or more application privileges, and throw AuthorizationException if
 * any is missing. Methods that take a script app id then load that ScriptApp and reject it when
 * its ApplicationID differs from the one requested. Reads go through AppScriptReader. Writes
 * change ScriptApp or ClickScript business objects and persist them with Update. Running scripts
 * goes through ClickScriptEvaluator, or directly through the script for right-click menu scripts.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Privitix;
using Privitix.Web.Services;
using Privitix.Directory;
using WelmeRel.Online;
using WelmeRel.WebServiceScript;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Event;
using WelmeRel.Online.Directory;
using Privitix.Scripting;

namespace WelmeRel.AppScript.Service
{
    public class AppScriptFacade : ServiceFacadeBase
    {
        int m_iSessionID = 0;
        /// <summary>
        /// The session id is stored as given, and the base class reads it back through
        /// GetSessionID.
        /// </summary>
        public AppScriptFacade(int iSessionID)
        {
            m_iSessionID = iSessionID;
        }

        #region IFacadeBase Members

        protected override int GetSessionID
        {
            get { return m_iSessionID; }
        }
        #endregion        

        #region Members
        public IEnumerable<String> GetClickScriptKinds(int iApplicationID)
        {
            Session sess = GetSession(iApplicationID);
            // Both privileges are required, because the condition throws if either one is missing.
            if (!sess.CheckApplicationPrivilege("_EditClickScript")
              || !sess.CheckApplicationPrivilege("_EditScriptApp")
              )
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Returns the static list of click script kinds. Nothing here depends on the
            // application id beyond the privilege check.
            return ClickScript.Kinds;
        }

        public IEnumerable<ScriptAppBag> GetScriptApps(int iApplicationID)
        {
            Session sess = GetSession(iApplicationID);
            if (!sess.CheckApplicationPrivilege("_EditScriptApp"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            AppScriptReader asr = new AppScriptReader();
            // Only script apps of the requested application are returned, and the privilege was
            // checked for that same application.
            return asr.GetScriptAppsByApplication(iApplicationID);
        }

        public IEnumerable<ClickScriptBag> GetClickScripts(int iApplicationID, int iScriptAppID)
        {
            Session sess = GetSession(iApplicationID);
            if (!sess.CheckApplicationPrivilege("_EditClickScript")
              || !sess.CheckApplicationPrivilege("_EditScriptApp")
              )
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            AppScriptReader asr = new AppScriptReader();
            // Both ids go to the reader. No ScriptApp is loaded here, so ownership of iScriptAppID
            // is not checked separately.
            return asr.GetClickScriptsByApplicationAndScriptApp(iApplicationID, iScriptAppID);
        }

        public IEnumerable<ClickScriptBag> GetUsableClickScriptsByKind(int iApplicationID, string strKind)
        {
            // No application-wide privilege is required. Instead, each script is filtered by the
            // per-item "_UseClickScript" check below.
            Session sess = GetSession(iApplicationID);

            List<ClickScriptBag> scripts = null;
            AppScriptReader asr = new AppScriptReader();
            List<IBORepresentation> bags = new List<IBORepresentation>(asr.GetByApplication(iApplicationID));
            // A script is kept only if all three conditions hold: the user may use that specific
            // script id, its Kind equals strKind exactly (case-sensitive), and it is not disabled.
            // If no script matches, an empty list is returned, not null.
            scripts = bags.FindAll(delegate(IBORepresentation bag) { return sess.CheckApplicationPrivilege("_UseClickScript", bag.ID) && (bag as ClickScriptBag).Kind == strKind && !(bag as ClickScriptBag).Disabled; })
                                    .ConvertAll<ClickScriptBag>(delegate(IBORepresentation bag) { return bag as ClickScriptBag; });
            return scripts;
        }

        public ClickScriptBag GetClickScriptByID(int iApplicationID, int iSuScriptID, string strKind)
        {
            Session sess = GetSession(iApplicationID);
            // The privilege is checked against the specific script id, not only the application.
            if (!sess.CheckApplicationPrivilege("_EditClickScript", iSuScriptID))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // strKind selects which ClickScript subclass is created. Load then fills it by script
            // id and application id.
            ClickScript css = ClickScript.New(strKind);
            css.Load(iSuScriptID, iApplicationID);
            return css.ToBag();
        }

        public ScriptAppBag SaveScriptApp(int iApplicationID, int iScriptAppID, string strName, string strDescription, int[] arrRoles)
        {
            Session sess = GetSession(iApplicationID);
            if (!sess.CheckApplicationPrivilege("_EditScriptApp"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // At least one role is required. An empty array is rejected before anything is loaded
            // or changed.
            if (arrRoles.Length == 0)
                throw new ArgumentException("You must select at least one role.");

            ScriptApp app = new ScriptApp();

            // New?
            if (iScriptAppID > 0)
            {
                // An id greater than 0 means an existing app is edited. Zero or a negative id
                // creates a new app in the else branch.
                app.LoadByID(iScriptAppID);

                if (app.ApplicationID != iApplicationID)
                {
                    throw new Privitix.Directory.Security.AuthorizationException(
                        "App does not belong to this application",
                        Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }
            }
            else
            {
                // A new app is bound to the requested application here, so the ownership check
                // above is not needed for it.
                app.ApplicationID = iApplicationID;
            }

            app.Name = strName;
            app.Description = strDescription;

            // Determine whether or not roles need to be updated.
            bool bModified = false;
            // This block and the next loop compare the two role sets in both directions, ignoring
            // order. For example, existing {1,2} and requested {2,1} leave bModified false.
            // Requested {1,2,3} is caught by the second loop when it reaches 3.
            foreach (int rid in app.RoleIDs)
            {
                if (Array.FindIndex(arrRoles, delegate(int x) { return x == rid; }) == -1)
                {
                    bModified = true;
                    break;
                }
            }

            if (!bModified)
            {
                foreach (int rid in arrRoles)
                {
                    if (new List<int>(app.RoleIDs).FindIndex(delegate(int x) { return x == rid; }) == -1)
                    {
                        bModified = true;
                        break;
                    }
                }
            }

            if (bModified)
            {
                // RoleIDs is reassigned only when membership actually differs.
                app.RoleIDs = arrRoles;
            }

            // Name and description are always written, even when the roles were left unchanged.
            app.Update();
            return app.ToBag();
        }

        public void RemoveScriptApp(int iApplicationID, int iScriptAppID)
        {
            Session sess = GetSession(iApplicationID);
            if (!sess.CheckApplicationPrivilege("_EditScriptApp"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ScriptApp app = new ScriptApp();
            // Loading and the ownership check happen only for a positive id. Otherwise SyncRemove
            // is called on a freshly constructed ScriptApp.
            if (iScriptAppID > 0)
            {
                app.LoadByID(iScriptAppID);
                if (app.ApplicationID != iApplicationID)
                {
                    throw new Privitix.Directory.Security.AuthorizationException(
                        "App does not belong to this application",
                        Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }
            }

            app.SyncRemove();
        }

        public bool AddReference(int iApplicationID, int iScriptAppID, int iObjID, string strType)
        {
            Session sess = GetSession(iApplicationID);
            if (!sess.CheckApplicationPrivilege("_EditScriptApp"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }


            // The referenced object is resolved and checked for ownership before the script app is
            // loaded. A bad type or a foreign object fails first.
            IScriptAppReferable obj = _loadScriptAppReferable(iApplicationID, iObjID, strType);

            ScriptApp app = new ScriptApp();
            app.LoadByID(iScriptAppID);
            if (app.ApplicationID != iApplicationID)
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "App does not belong to this application",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
            }

            // Returns whatever AppendReferencedObject reports for this object.
            return app.AppendReferencedObject(obj);
        }

        public void RemoveReference(int iApplicationID, int iScriptAppID, int iObjID, string strType)
        {
            Session sess = GetSession(iApplicationID);
            if (!sess.CheckApplicationPrivilege("_EditScriptApp"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            IScriptAppReferable obj = _loadScriptAppReferable(iApplicationID, iObjID, strType);

            ScriptApp app = new ScriptApp();
            app.LoadByID(iScriptAppID);
            if (app.ApplicationID != iApplicationID)
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "App does not belong to this application",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
            }

            app.RemoveReferencedObject(obj);
        }

        /// <summary>
        /// Maps strType to a writer by comparing it with the localized FriendlyTypeName of each
        /// candidate, looked up in the "VehicleTracker" client phrases of the current session's
        /// locale. The candidates are tried in order: user tag, geofence tag, event expression
        /// evaluator, command tag. For example, if strType equals the localized geofence tag name,
        /// the first comparison fails and obj becomes a GeofenceTagWriter. The second comparison
        /// then matches, and the later checks keep it. Callers must pass the display name in the
        /// session's language.
        /// </summary>
        static private IScriptAppReferable _loadScriptAppReferable(int iApplicationID, int iObjID, string strType)
        {
            Privitix.Localization.Language.Phrases phrases = Session.CurrentSession.Locale.Lang["VehicleTracker"].Client;
            IScriptAppReferable obj = new UserTagWriter();
            if (strType != phrases[obj.FriendlyTypeName])
                obj = new GeofenceTagWriter();
            if (strType != phrases[obj.FriendlyTypeName])
                obj = new EventExpressionEvaluatorWriter() as IScriptAppReferable;
            if (strType != phrases[obj.FriendlyTypeName])
                obj = new CommandTagWriter();
            if (strType != phrases[obj.FriendlyTypeName])
                throw new Exception("Type not found.");

            (obj as Privitix.DAO.BOItem).LoadByID(iObjID);
            // After LoadByID, an ID of 0 or less is treated as "not found".
            if (obj.ID <= 0)
                throw new Exception("Object not found.");

            // The object must belong to the caller's application, which stops cross-application
            // references.
            if (obj.ApplicationID != iApplicationID)
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "Item does not belong to this application",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
            }
            return obj;
        }

        public IEnumerable<ScriptAppReference> GetReferences(int iApplicationID, int iScriptAppID)
        {
            Session sess = GetSession(iApplicationID);
            if (!sess.CheckApplicationPrivilege("_EditScriptApp"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ScriptApp app = new ScriptApp();
            // With an id of 0 or less, no app is loaded or checked, and the reader is queried with
            // that id directly.
            if (iScriptAppID > 0)
            {
                app.LoadByID(iScriptAppID);
                if (app.ApplicationID != iApplicationID)
                {
                    throw new Privitix.Directory.Security.AuthorizationException(
                        "App does not belong to this application",
                        Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }
            }

            AppScriptReader asr = new AppScriptReader();
            return asr.GetReferencesByScriptApp(iScriptAppID, true, true);
        }

        /// <summary>
        /// The order of steps is: privileges, then the name and script text checks, then load or
        /// initialise, then assign common fields, then check script app ownership, then apply
        /// kind-specific settings, then Update, and last save the editor context. Returns the saved
        /// script's ID.
        /// </summary>
        public int SaveClickScript(int iApplicationID, int iSuScriptID, string strKind, string strName, string strScript,
            string strEditorContext, bool bDisabled, int[] arrPublisherIDs, int iScriptAppID, 
            string strDate, string strTimeOfDay, int iIntervalMin, int iNotifierEventRuleID, bool bNotifierStart, bool bNotifierEnd, string strPipeLabel
            )
        {
            Session sess = GetSession(iApplicationID);
            // "_EditScriptApp" is required only when the script is being attached to a script app
            // (a positive id).
            if (iScriptAppID > 0 && !sess.CheckApplicationPrivilege("_EditScriptApp"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            if (!sess.CheckApplicationPrivilege("_EditClickScript"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // A name made only of whitespace, such as "  ", trims to "" and is rejected. The same
            // holds for the script text below.
            if (string.IsNullOrEmpty(strName.Trim()))
            {
                string str = "Name cannot be empty.";
                throw new Privitix.Directory.DirectoryException(str,str);
            }

            if (string.IsNullOrEmpty(strScript.Trim()))
            {
                string str = "Script cannot be empty.";
                throw new Privitix.Directory.DirectoryException(str,str);
            }

            ClickScript css = ClickScript.New(strKind);
            // A positive id loads the existing script in this application. Otherwise a new script
            // of strKind is bound to the application.
            if (iSuScriptID > 0)
            {
                css.Load(iSuScriptID, iApplicationID);
            }
            else
            {
                css.ApplicationID = iApplicationID;
            }

            css.Name = strName;
            css.Script = strScript;
            css.Disabled = bDisabled;
            // Fields were already assigned above, but nothing is persisted until Update. A foreign
            // script app therefore aborts the save with nothing written.
            if (iScriptAppID > 0)
            {
                ScriptApp app = new ScriptApp();
                app.LoadByID(iScriptAppID);
                if (app.ApplicationID != iApplicationID)
                {
                    throw new Privitix.Directory.Security.AuthorizationException(
                        "App does not belong to this application",
                        Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }
            }
            css.ScriptAppID = iScriptAppID;
            css.PublisherIDs = arrPublisherIDs;

            // Update timer-specific info for timer scripts
            TimerClickScript timer = css as TimerClickScript;
            // Only timer scripts use the date, time-of-day and interval arguments. Other kinds
            // ignore them.
            if (timer != null)
            {
                timer.Schedule(strDate, strTimeOfDay, iIntervalMin);
            }

            // Bind event-specific info for notifier scripts
            NotifierClickScript notifier = css as NotifierClickScript;
            if (notifier != null)
            {
                // "_EditEventRule" is demanded only when an existing notifier script is edited,
                // not when a new one is created.
                if (iSuScriptID > 0 && !sess.CheckApplicationPrivilege("_EditEventRule"))
                {
                    throw new Privitix.Directory.Security.AuthorizationException(
                        "You have insufficient rights to perform this operation",
                        Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }
                if (iNotifierEventRuleID <= 0)
                {
                    throw new Exception("Must select an Event Rule.");
                }
                // At least one of start or end must be chosen. If both are false, the save is
                // rejected.
                if (!bNotifierStart && !bNotifierEnd)
                {
                    throw new Exception("Must specify when to execute.");
                }
                notifier.BindToEvent(iNotifierEventRuleID, bNotifierStart, bNotifierEnd);
            }

            // Set pipe label for pipe scripts.
            PipeClickScript pipe = css as PipeClickScript;
            if (pipe != null)
            {
                // Only null or "" is rejected here. The label is not trimmed, so whitespace is
                // accepted.
                if (string.IsNullOrEmpty(strPipeLabel))
                {
                    throw new Exception("Pipe Label cannot be empty.");
                }
                pipe.PipeLabel = strPipeLabel;
            }

            // The editor context is saved only after Update succeeds, so a failed save leaves the
            // stored context untouched.
            css.Update();

            ScriptEditorContextManager secm = new ScriptEditorContextManager();           
            secm.Save(css, strEditorContext);

            return css.ID;
        }

        public void RemoveClickScript(int iApplicationID, int iSuScriptID)
        {
            Session sess = GetSession(iApplicationID);
            // This is a per-script privilege check, the same one GetClickScriptByID uses.
            if (!sess.CheckApplicationPrivilege("_EditClickScript", iSuScriptID))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Create loads the script by id within the application. Remove and then Update apply
            // the deletion.
            ClickScript css = ClickScript.Create(iSuScriptID, iApplicationID);
            css.Remove();
            css.Update();

            // Protect - delete context for all users (only those included in the app is checked above)
            ScriptEditorContextManager secm = new ScriptEditorContextManager();
            // Saved editor contexts are deleted for every user, not only the caller.
            secm.DeleteContextsForAllUsers(css);
         
        }

        /// <summary>
        /// Runs unsaved editor text as a throwaway ClickScript of strPublisherKind and returns a
        /// serialized ClickScriptRunResult. Privilege and operation errors are thrown before the
        /// try block. Anything thrown inside it, including the ownership check, is returned as a
        /// result that carries the exception.
        /// </summary>
        public Privitix.Serialization.SerializationWrapper RunClickScriptFromEditor(
            int iApplicationID, string strScript, string strPublisherKind, string strPublisherName,
            string strOperation, string[] arrArgs, int iScriptAppID, string strState
            )
        {
            Session sess = GetSession(iApplicationID);
            if (
                    (iScriptAppID > 0 && !sess.CheckApplicationPrivilege("_EditScriptApp"))
                      || !sess.CheckApplicationPrivilege("_EditClickScript")
                )
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ClickScript css = ClickScript.New(strPublisherKind);
            // The operation must be one that the chosen script kind supports.
            if (!css.HasOperation(strOperation))
                throw new Exception("Invalid operation specified.");

            css.ApplicationID = iApplicationID;
            css.Script = strScript;
            css.ScriptAppID = iScriptAppID;
            // A null test state becomes "", so the evaluator never receives null.
            css.TestState = strState ?? "";
            css.Disabled = false;
            EditorScriptLogger logger = new EditorScriptLogger();
            ClickScriptEvaluator eval = new ClickScriptEvaluator();
            eval.SetScriptLogger(logger);
            try
            {
                ScriptApp app = new ScriptApp();
                // LoadByID runs even for an id of 0 or less, but the ownership check applies only
                // to positive ids.
                app.LoadByID(iScriptAppID);
                if (iScriptAppID > 0 && app.ApplicationID != iApplicationID)
                {
                    throw new Privitix.Directory.Security.AuthorizationException(
                        "App does not belong to this application",
                        Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }
                GateUser user = new GateUser();
                user.LoadByID(app.RunAsUserID);
                // The script runs as the script app's RunAsUserID user for the duration of the
                // using block, not as the caller.
                using (AuthenticationManager.SwitchUser(user))
                {

                    eval.Run(css, css.GetTestPublisher(strPublisherName), strOperation, css.GetTestArgs(arrArgs));
                }
                // The result collects the logger output and the evaluator's HTTP and test state
                // from this run.
                return new ClickScriptRunResult(logger, eval).Serialize();
            }
            catch (Exception ex)
            {
                return new ClickScriptRunResult(logger, ex, eval).Serialize();
            }
        }

        public void RunClickScript(int iApplicationID, int iScriptID, int iUserID)
        {
            Session sess = GetSession(iApplicationID);
            if (!sess.CheckApplicationPrivilege("_UseClickScript", iScriptID))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Only the exact type UserRightClickMenuClickScript can be run this way, so any other
            // kind fails with InvalidOperationException.
            ClickScript css = ClickScript.Create(iScriptID, iApplicationID);
            if (css.GetType() != typeof(UserRightClickMenuClickScript))
                throw new InvalidOperationException("Invalid script type");

            // A disabled script returns silently without running and without raising an error.
            if (!css.Disabled)
            {
                // The publisher is the user identified by iUserID, resolved through the script's
                // IDirectlyRunnable interface. Both remaining arguments are passed as null.
                css.EvaluateScript((css as ClickScript.IDirectlyRunnable).GetPublisherByID(iUserID), null, null);
            }
        }
        public ExposedItemInfo[] GetEditorInfo(int iApplicationID, string strSubType, int iScriptAppID, string[] arrOperations)
        {
            Session sess = GetSession(iApplicationID);
            // This uses the session's assert form of the privilege check instead of the
            // throw-if-false pattern used elsewhere in this class.
            sess.AssertApplicationPrivileges("_EditClickScript");
            return new ClickScriptEvaluator().GetEditorInfo(strSubType, iScriptAppID, arrOperations);
        }

        public string GetGuid()
        {
            // Returns a new random GUID in the default 36-character hyphenated form.
            return Guid.NewGuid().ToString();
        }

        #endregion
    }
}
