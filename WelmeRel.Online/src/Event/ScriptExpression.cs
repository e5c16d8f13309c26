/*
 * Builds an event expression whose boolean result comes from running a stored script through a
 * lazily created EventScriptEvaluator. Evaluate attaches file, terminal and application console
 * loggers, switches to the context user and runs the script inside a ScriptRoundTrip. StartEvent,
 * EndEvent and EndAllEvents write event state into the evaluation context. SetVariable stores
 * template variables under both a bare and a namespaced key, and Resolve prefers the namespaced
 * one. Script text lives on the DAO, the editor context goes through ScriptEditorContextManager,
 * and Upgrade rewrites stored scripts and drops old subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.ObjectEvent;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.DAO;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Text;
using Privitix.Scripting;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Scripting.ScriptLogger;
using WelmeRel.Online.Message;
using WelmeRel.Online.ApplicationConsole;
using WelmeRel.Online.Net;
using Privitix.Templating;
using NLog;

namespace WelmeRel.Online.Event
{
    [Loadable(Installable = true, Description = "Expressions evaluating message records based on a defined script")]
    public class ScriptExpression : EventExpression, IScriptContainer
    {
        private static new NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the editor context only while no ID exists; the OnUpdateID handler saves it later.
        /// </summary>
        private string m_strEditorContext;
        private string m_strName = "Script Expression";
        private bool? m_bReadOnlyUI = null;
        private List<TemplateVariable> m_lstSupportedVariables = new List<TemplateVariable>();
        /// <summary>
        /// Each variable is stored twice, under its bare key and under key-namespace.
        /// </summary>
        private Dictionary<string, TemplateVariable> m_dicVariableValues = new Dictionary<string, TemplateVariable>();
        private EventScriptEvaluator m_evaluator = null;

        public ScriptExpression()
        {
            // The DAO property casts this object to ScriptExpressionDAOSQL, so the factory must
            // return that type or every Script access throws InvalidCastException.
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetScriptExpressionDAO());
        }

        /// <summary>
        /// Created once and then kept, so Validate and Evaluate share one evaluator and each resets
        /// its loggers and engine setting before running.
        /// </summary>
        private EventScriptEvaluator Evaluator
        {
            get
            {
                if (this.m_evaluator == null)
                {
                    this.m_evaluator = new EventScriptEvaluator();
                }

                return this.m_evaluator;
            }
        }

        public bool Validate(int iApplicationID)
        {
            this.Evaluator.SetScriptLogger(new EditorScriptLogger());
            this.Evaluator.UseSharedEngine(false);
            return this.Evaluator.TestRun(null, this, "", iApplicationID, new GateUser(), 0.0f);
        }

        public override bool Evaluate(GateMessage currentGateMessage)
        {
            var exposableRecords = new GateMessageRecordsExposable(currentGateMessage.Records);
            // Context and Context.Evaluator must be set. The as cast yields null when Context is
            // not an ITerminalWriter, and reading WriteToTerminal then throws.
            FileScriptLogger fileLogger = new FileScriptLogger(this.Context.Evaluator.Name);
            ApplicationConsoleLogger appLogger = new ApplicationConsoleLogger();

            this.Evaluator.SetScriptLogger(new IScriptLogger[]
                {
                    fileLogger,
                    new TerminalScriptLogger((Context as ITerminalWriter).WriteToTerminal, "ScriptExpression: "),
                    appLogger
                }
            );

            // Validate turns the shared engine off, so this setting is reapplied on each call.
            this.Evaluator.UseSharedEngine(true);

            try
            {
                using (AuthenticationManager.SwitchUser(Context.User))
                {
                    using (new ScriptRoundTrip("Script Expression", this.Context.Evaluator.Name,
                        null,
                        this.Context.Evaluator.ApplicationID))
                    {
                        return this.Evaluator.Run(currentGateMessage, this.Context, this);
                    }
                }
            }
            catch (Exception ex)
            {
                fileLogger.Error(ex);
                // Rethrowing with throw keeps the original stack trace for callers after the file
                // log entry.
                throw;
            }
        }

        public void StartEvent(string strNamespace, string strNotifierGroup)
        {
            EventExpressionEvaluationContext evalContext = Context as EventExpressionEvaluationContext;

            // Does nothing for other context types. Otherwise the state for the namespace is
            // replaced, not merged.
            if (evalContext != null)
            {
                evalContext.AdditionalEventsState[strNamespace] = new AdditionalEventState { Result = true, NotifierGroup = strNotifierGroup };
            }
        }

        public void EndEvent(string strNamespace, bool bOnPrevious)
        {
            EventExpressionEvaluationContext evalContext = Context as EventExpressionEvaluationContext;

            if (evalContext != null)
            {
                // EndsOnPrevious is flagged only when requested and when a last event exists for
                // the namespace. The state is reset to false either way, with no notifier group.
                if (bOnPrevious && evalContext.LastEvents.ContainsKey(strNamespace))
                {
                    evalContext.LastEvents[strNamespace].EndsOnPrevious = true;
                }

                evalContext.AdditionalEventsState[strNamespace] = new AdditionalEventState { Result = false };
            }
        }

        public void EndAllEvents(bool bOnPrevious)
        {
            EventExpressionEvaluationContext evalContext = Context as EventExpressionEvaluationContext;

            if (evalContext != null)
            {
                // Only namespaces present in LastEvents are ended; AdditionalEventsState entries
                // for any other namespace keep their value.
                foreach (string lastEvent in evalContext.LastEvents.Keys)
                {
                    if (bOnPrevious)
                    {
                        evalContext.LastEvents[lastEvent].EndsOnPrevious = true;
                    }

                    evalContext.AdditionalEventsState[lastEvent] = new AdditionalEventState { Result = false };
                }
            }
        }

        #region properties

        #region IScriptContainer Members

        public string Script
        {
            get { return this.DAO.Script; }
            set { this.DAO.Script = value; }
        }

        public KeyValuePair<Privitix.Scripting.ScriptType, int> ScriptEditorContextKey
        {
            get { return new KeyValuePair<Privitix.Scripting.ScriptType, int>(Privitix.Scripting.ScriptType.Event, this.ID); }
        }

        public Type OutputType
        {
            get { return typeof(bool); }
        }

        public string FriendlyName
        {
            get
            {
                // Any exception while reading the context falls back to the ID form. ID 42 gives
                // "ScriptExpressionID=42", and an ID of 0 or less gives just "ScriptExpression".
                try
                {
                    return string.Format("{0}(RuleID={1})", this.Context.Evaluator.Name, this.Context.Evaluator.ID);
                }
                catch
                {
                    return "ScriptExpression" + (this.ID > 0 ? "ID=" + this.ID : "");
                }
            }
        }

        public string EditorContext
        {
            get
            {
                ScriptEditorContextManager contextManager = new ScriptEditorContextManager();
                return contextManager.Load(this);
            }
            set
            {
                // With an ID the context is saved at once. Without one it is kept, and the
                // OnUpdateID handler saves the last value set once the DAO raises that event. Each
                // such set attaches another handler.
                if (ID > 0)
                {
                    ScriptEditorContextManager contextManager = new ScriptEditorContextManager();
                    contextManager.Save(this, value);
                }
                else
                {
                    this.m_strEditorContext = value;
                    this.DAO.OnUpdateID += new ScriptExpressionDAOSQL.OnUpdateIDHandler(m_delayedSaveScriptEditorContext);
                }
            }
        }

        private void m_delayedSaveScriptEditorContext()
        {
            ScriptEditorContextManager contextManager = new ScriptEditorContextManager();
            contextManager.Save(this, this.m_strEditorContext);
        }

        #endregion

        #region LoadableInstance Members

        public override string Name
        {
            get { return m_strName; }
        }

        #endregion

        #region UI Members

        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/EventExpressions/ScriptExpressionControl.ascx"; }
        }

        #endregion

        #endregion

        #region methods

        public override void Install(LoadableType typeInfo)
        {
            base.Install(typeInfo);
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            // The old version is read before base.Upgrade runs. Each step below runs only when
            // upgrading from a version under its threshold (the second also at it).
            System.Version oldVersion = new System.Version(typeInfo.OldVersion);

            base.Upgrade(typeInfo);

            /*
             * Update of report.context.isFirstInDay, report.context.isLastInDay.
             */
            if (oldVersion < new System.Version("4.0.0.3843"))
            {
                m_fixReportScriptAPI();
            }

            /*
             * Removes the subscriptions on GateUser "Update" and "Removing" made by older versions.
             */
            if (oldVersion <= new System.Version("4.0.0.5096"))
            {
                ObjectEventManager ObjectEventManager = new ObjectEventManager();
                ObjectEventManager.Unsubscribe(0, typeof(GateUser), 0, this.GetType(), "Update");
                ObjectEventManager.Unsubscribe(0, typeof(GateUser), 0, this.GetType(), "Removing");
            }
        }

        protected ScriptExpressionDAOSQL DAO
        {
            get { return (ScriptExpressionDAOSQL)DaoBaseObject; }
        }

        public override int GetHashCode()
        {
            // Combines the base hash, as text, with the script: base 17 with script "x" hashes the
            // string "17x". Editing Script therefore changes the hash.
            string strIdentifier = base.GetHashCode().ToString() + Script;
            return strIdentifier.GetHashCode();
        }

        public override TemplateVariable Resolve(TemplateParser p, string strVariable)
        {
            // Variable keys match without regard to case, and the dictionary lookup below uses
            // the key as it was stored.
            TemplateVariable supportedVar = SupportedVariables.Find(templateVar => { return templateVar.Key.Equals(strVariable, StringComparison.InvariantCultureIgnoreCase); });

            string strNamespace = null;
            EventExpressionEvaluationContext evalContext = this.Context as EventExpressionEvaluationContext;

            if (evalContext != null)
            {
                // With an evaluation context, NotifyingEvent must be set because the namespace
                // comes from it.
                strNamespace = evalContext.NotifyingEvent.Namespace;
            }
            else
            {
                strNamespace = string.Empty;
            }

            // After SetVariable("speed", "A"), resolving "SPEED" in namespace A matches key
            // "speed" and returns the "speed-A" entry. In namespace B, "speed-B" is absent, so the
            // bare "speed" entry is used instead, which holds the last value set in any namespace.
            // A variable not in SupportedVariables returns null.
            string strDictKey = m_GetDictionaryKey(supportedVar != null ? supportedVar.Key : strVariable, strNamespace);
            TemplateVariable retVal = null;

            if (supportedVar != null)
            {
                if (!m_dicVariableValues.TryGetValue(strDictKey, out retVal))
                {
                    retVal = m_dicVariableValues[supportedVar.Key];
                }
            }

            return retVal;
        }

        public void SetVariable(TemplateVariable templateVar, string strNamespace)
        {
            // The supported list keeps a copy with an empty value, so it records only the key and
            // the value type.
            TemplateVariable emptyValueVar = new TemplateVariable(templateVar.Key, "", templateVar.ValueType);

            if (!SupportedVariables.Contains(emptyValueVar))
            {
                SupportedVariables.Add(emptyValueVar);
            }

            // With a null or empty namespace this key equals the bare key, so both writes below
            // hit the same entry.
            string strDictKey = m_GetDictionaryKey(templateVar.Key, strNamespace);

            if (!m_dicVariableValues.ContainsKey(templateVar.Key))
            {
                m_dicVariableValues.Add(templateVar.Key, templateVar);
            }
            else
            {
                m_dicVariableValues[templateVar.Key] = templateVar;
            }

            if (!m_dicVariableValues.ContainsKey(strDictKey))
            {
                m_dicVariableValues.Add(strDictKey, templateVar);
            }
            else
            {
                m_dicVariableValues[strDictKey] = templateVar;
            }
        }

        /// <summary>
        /// ("speed", "A") gives "speed-A", while ("speed", "") or a null namespace gives "speed".
        /// </summary>
        private string m_GetDictionaryKey(string strOriginalKey, string strNamespace)
        {
            string strDictKey = strOriginalKey;

            if (!string.IsNullOrEmpty(strNamespace))
            {
                strDictKey += "-" + strNamespace;
            }

            return strDictKey;
        }

        #region ITemplateExportable Members

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);

            // Only Script is added beyond the base data; ImportObjectDataXML reads it back under
            // the same name.
            writer.WriteValue("Script", this.Script);
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);

            this.Script = node.ReadValue<string>("Script");
        }

        public override List<TemplateVariable> SupportedVariables
        {
            get { return m_lstSupportedVariables; }
        }

        #endregion

        #endregion

        #region EventExpression Members

        public override void Remove()
        {
            ScriptEditorContextManager contextManager = new ScriptEditorContextManager();
            // Deletes the editor contexts for every user before base.Remove runs.
            contextManager.DeleteContextsForAllUsers(this);

            base.Remove();
        }

        public override bool ReadOnlyUI
        {
            get
            {
                if (!m_bReadOnlyUI.HasValue)
                {
                    // Checked once against the current session, so later privilege changes are not
                    // seen by this instance.
                    m_bReadOnlyUI = !Session.CurrentSession.CheckApplicationPrivilege("_EditScriptExpression");
                }

                return m_bReadOnlyUI.Value;
            }
        }

        public override bool OnePerRule
        {
            get { return true; }
        }

        #endregion

        #region ScriptRootRewriter

        #region readers
        private class ScriptExpressionReaderDAO : Privitix.DAO.DAOReaderBase
        {
            public IEnumerable<int> GetAllScriptExpressionIDs()
            {
                // The query is set here before Execute runs, because GetSqlCommand returns it. As
                // an iterator, nothing runs until the caller enumerates the result.
                _strQuery = "select gate_event_expression_id from script_event_expression";
                IDataReader dataReader;

                foreach (object rawReader in this.Execute())
                {
                    dataReader = rawReader as IDataReader;
                    yield return Privitix.DAO.DAOReaderBase.GetInteger(dataReader, "gate_event_expression_id");
                }
            }

            private string _strQuery;
            protected override string GetSqlCommand()
            {
                return this._strQuery;
            }
        }
        #endregion

        private void m_fixReportScriptAPI()
        {
            ScriptExpressionReaderDAO reader = new ScriptExpressionReaderDAO();
            // Every script expression is loaded, both old context names are replaced and Update is
            // called, whether or not the text changed.
            foreach (int iScriptExpressionID in reader.GetAllScriptExpressionIDs())
            {
                ScriptExpression scriptExpression = new ScriptExpression();
                scriptExpression.LoadByID(iScriptExpressionID);

                string strScript = scriptExpression.Script;

                scriptExpression.Script = strScript.Replace("report.context.isFirstInDay", "report.context.isFirstValidInDay").Replace("report.context.isLastInDay", "report.context.isLastValidInDay");
                scriptExpression.Update();
            }
        }
        #endregion
    }
}
