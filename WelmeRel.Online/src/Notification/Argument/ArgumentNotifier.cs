/*
 * Resolves a user-defined event argument from templates and holds it until CollectArgument packs
 * it with the notifier ID into an ArgumentNotifierValueBag. Notify, NotifyPending and NotifyEnd
 * each decide whether to re-resolve StartValue or EndValue through the evaluator's Resolve
 * handler. Each resolution produces two strings: one parsed with the session locale and one parsed
 * plainly, kept as the SI value. The three template settings are read and written through
 * ArgumentNotifierDAO. Install moves rows from a table named 4_0_arguments into new
 * ArgumentNotifiers on the matching event evaluators and then drops that table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using Privitix.Reflection;
using Privitix.Localization;
using Privitix.Text;

using WelmeRel.Online.DAO;
using Privitix.DAO;
using System.Web;
using WelmeRel.Online.Message;
using System.Web.UI;
using Privitix.Directory;
using WelmeRel.Online.Notification.Argument.DAO;
using WelmeRel.Online.Event;

namespace WelmeRel.Online.Notification.Argument
{
    [Loadable(Description="Add arguments to event", Installable=true)]
    public class ArgumentNotifier : Notifier
    {
        /// <summary>
        /// Contains the resolved variable value.
        /// </summary>
        private string m_strArgumentValue;
        /// <summary>
        /// Contains the resolved variable value (SI-unit).
        /// </summary>
        private string m_strArgumentSIValue = null;

        /// <summary>
        /// The dependency variable list.
        /// </summary>
        private List<TemplateVariable> m_lstVarDeps = null;

        /// <summary>
        /// 
        ///  Constructor.
        /// 
        /// </summary>
        public ArgumentNotifier()
        {
            // Every settings property casts DAOBase to ArgumentNotifierDAO, so this DAO must stay
            // the one set here.
            SetDaoObject(new ArgumentNotifierDAO());
        }

        /// <summary>
        /// 
        /// Return notifier Name type 
        /// 
        /// </summary>
        public override string NotifierTypeName
        {
            get { return "Argument"; }
        }

        /// <summary>
        /// 
        /// notify 
        /// </summary>
        /// <param name="context"></param>
        public override void Notify(NotificationContext context)
        {
            // A null or empty StartValue makes both stored values null.
            m_strArgumentValue = m_Resolve(context, this.StartValue);
            m_strArgumentSIValue = m_ResolveSIValue(context, this.StartValue);
        }
        /// <summary>
        /// 
        /// notify 
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override NotifyMode NotifyPending(NotificationContext context)
        {
            // Only update the argument value if the pending template says so
            if (!string.IsNullOrEmpty(this.StartValue) && this.StartValue.Contains("$"))
            {
                // A template such as "Level $X" is resolved again on each pending call; a template
                // with no "$", such as "fixed text", has nothing to update, so both values are
                // cleared to null.
                m_strArgumentValue = m_Resolve(context, this.StartValue);
                m_strArgumentSIValue = m_ResolveSIValue(context, this.StartValue);
            }
            else
            {
                m_strArgumentValue = null;
                m_strArgumentSIValue = null;
            }

            // The notify mode itself is left to the base class; this override only refreshes the
            // stored values.
            return base.NotifyPending(context);
        }

        /// <summary>
        /// The NotifyEnd implementation.
        /// </summary>
        /// <param name="context"></param>
        public override void NotifyEnd(NotificationContext context)
        {
            // At the end of an event a configured EndValue is resolved; without one the values
            // change only when the template asks for a "$FINAL" variable; otherwise whatever Notify
            // or NotifyPending stored is kept.
            if (!string.IsNullOrEmpty(this.EndValue))
            {
                m_strArgumentValue = m_Resolve(context, this.EndValue);
                m_strArgumentSIValue = m_ResolveSIValue(context, this.EndValue);
            }
            else if (!string.IsNullOrEmpty(this.StartValue) && this.StartValue.Contains("$FINAL"))
            {
                // Any StartValue containing the substring "$FINAL" is resolved once more at the
                // end, so such variables get their end-of-event value.
                m_strArgumentValue = m_Resolve(context, this.StartValue);
                m_strArgumentSIValue = m_ResolveSIValue(context, this.StartValue);
            }
        }

        /// <summary>
        /// 
        /// Get variable dependencies 
        /// 
        /// </summary>
        public override List<TemplateVariable> VariableDependencies
        {
            get
            {
                // Built from both templates on first read and then reused for the life of this
                // instance.
                if (m_lstVarDeps == null)
                    m_lstVarDeps = ParseVariableDependencies(new string[] { this.StartValue, this.EndValue });

                return m_lstVarDeps;
            }
        }

        /// <summary>
        /// Resolves the template variables.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="strTemplate"></param>
        /// <returns></returns>
        private string m_Resolve(NotificationContext context, string strTemplate)
        {
            string resolveVariable = null;

            if (!string.IsNullOrEmpty(strTemplate))
            {
                // Handler is attached only for this one parse and removed in finally, so the
                // evaluator stays subscribed only while Parse runs, even if Parse throws.
                var t = new LocalizedTemplateParser();
                try
                {
                    t.ResolveVariable += context.Evaluator.Resolve;
                    // Uses the current session's locale, so the result is formatted for display;
                    // m_ResolveSIValue parses the same template without a locale.
                    resolveVariable = t.Parse(strTemplate, Session.CurrentSession.Locale);
                }
                finally
                {
                    t.ResolveVariable -= context.Evaluator.Resolve;
                }
            }

            return resolveVariable;
        }

        /// <summary>
        /// Resolves the template variables.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="strTemplate"></param>
        /// <returns></returns>
        private string m_ResolveSIValue(NotificationContext context, string strTemplate)
        {
            string resolveSIValue = null;

            if (!string.IsNullOrEmpty(strTemplate))
            {
                // The base TemplateParser is given no locale, so values come out as the
                // evaluator's Resolve returns them; this is the string stored as the SI value.
                var t = new Privitix.Text.TemplateParser();
                try
                {
                    t.ResolveVariable += context.Evaluator.Resolve;
                    resolveSIValue = t.Parse(strTemplate);
                }
                finally
                {
                    t.ResolveVariable -= context.Evaluator.Resolve;
                }
            }

            return resolveSIValue;
        }

        public string ArgumentName
        {
            get
            {
                // ArgumentName, StartValue and EndValue have no state of their own; they read and
                // write the child table columns through the DAO.
                return ((ArgumentNotifierDAO)DAOBase).ArgumentName;
            }
            set
            {
                ((ArgumentNotifierDAO)DAOBase).ArgumentName = value;
            }
        }

        public string StartValue
        {
            get
            {
                return ((ArgumentNotifierDAO)DAOBase).StartValue;
            }
            set
            {
                ((ArgumentNotifierDAO)DAOBase).StartValue = value;
            }
        }

        public string EndValue
        {
            get
            {
                return ((ArgumentNotifierDAO)DAOBase).EndValue;
            }
            set
            {
                ((ArgumentNotifierDAO)DAOBase).EndValue = value;
            }
        }

        /// <summary>
        /// Gets the ExecutionMode of the notifier. The ArgumentNotifier can not run during Import of a historical import.
        /// </summary>
        public override ExecutionMode ExecMode
        {
            get
            {
                return ExecutionMode.Live; // Do not run this under historical import events.
            }
        }


        /// <summary>
        /// Returns a snapshot of the currently stored values; before any notify stage has run, or
        /// after a stage cleared them, Value and SIValue are null.
        /// </summary>
        public ArgumentNotifierValueBag CollectArgument()
        {
            ArgumentNotifierValueBag bag = new ArgumentNotifierValueBag(
                this.ID, m_strArgumentValue, m_strArgumentSIValue);
            
            return bag;
        }


        public override string VirtualASCXFilePath
        {
            get
            {
                return "~/WebControls/Notifiers/ArgumentNotifierControl.ascx";
            }
        }


        /// <summary>
        /// The Equal function implementation.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality is decided only by the hash of ArgumentName + StartValue + EndValue, so two
            // notifiers with the same three strings are equal whatever their IDs; null parts
            // concatenate as empty strings.
            return (obj is ArgumentNotifier && obj.GetHashCode().Equals(this.GetHashCode()));
        }

        /// <summary>
        /// The GetHashCode implementation.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return (ArgumentName + StartValue + EndValue).GetHashCode();
        }

        public override void Update()
        {
            // Gives a default name before saving, but not to a notifier that is about to be
            // removed.
            if (IsMarkedForRemoval == false && string.IsNullOrEmpty(this.Name))
            {
                this.Name = "Argument Notifier";
            }

            base.Update();
        }

        #region TemplateExportableObject Members

        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            // These three keys must match those read in ImportObjectDataXML.
            writer.WriteValue("ArgumentName", this.ArgumentName);
            writer.WriteValue("StartValue", this.StartValue);
            writer.WriteValue("EndValue", this.EndValue);            
        }

        public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            this.ArgumentName = node.ReadValue<string>("ArgumentName");
            this.StartValue = node.ReadValue<string>("StartValue");
            this.EndValue = node.ReadValue<string>("EndValue");
        }

        #endregion

        #region ILoadable Members

        public override void Install(LoadableType typeInfo)
        {
            object objRes = null;
            string strTableName;

            // Table existence is checked differently per database: on MSSQL the query returns NULL
            // or 1; on any other type SHOW TABLES returns the name or no row.
            if (Privitix.DAO.DAOFactory.DatabaseType == "MSSQL")
            {
                strTableName = "[4_0_arguments]";
                objRes = DAOBase.ExecuteScalar(@"IF (OBJECT_ID(N'4_0_arguments', 'U') IS NULL) SELECT NULL AS res ELSE SELECT 1 AS res");
            }
            else
            {
                strTableName = "4_0_arguments";
                objRes = DAOBase.ExecuteScalar(@"SHOW TABLES LIKE '4_0_arguments'");
            }


            // Null covers the no-row case and DBNull covers the MSSQL NULL result, so migration
            // runs only when the table exists.
            if (objRes != null && !(objRes is System.DBNull))
            {
                string strSql = "SELECT * FROM " + strTableName;

                var dataReader = new GenericDataReader();
                // Column 0 is read as the event evaluator ID and column 1 as the template text;
                // the rows are copied into a list first, so the reader is fully consumed before
                // the loop issues its own loads and updates.
                var argumentItems = new List<KeyValuePair<int, string>>(dataReader.ExecuteSQL(strSql, row => new KeyValuePair<int, string>(
                    Convert.ToInt32(row[0]), row.GetString(1)
                )));

                foreach (var item in argumentItems)
                {
                    // Text longer than 255 characters is cut to its first 255, e.g. a
                    // 300-character value keeps characters 0–254.
                    string startValue = item.Value.Length > 255 ? item.Value.Substring(0, 255) : item.Value;
                    var eventExp = new EventExpressionEvaluatorWriter();
                    eventExp.LoadByID(item.Key);

                    // Every migrated row gets the fixed argument name "Argument1" and no EndValue.
                    eventExp.Notifiers.Add(new ArgumentNotifier { ArgumentName = "Argument1", StartValue = startValue });

                    eventExp.Update();
                }

                // The table is dropped only after every row has been moved; an exception in the
                // loop skips the drop.
                DAOBase.ExecuteNonQuery("DROP TABLE " + strTableName);
            }
        }

        #endregion

        #region GenericDataReader subclass

        /// <summary>
        /// Runs arbitrary SQL through DAOReaderBase by returning the stored text from
        /// GetSqlCommand.
        /// </summary>
        class GenericDataReader : DAOReaderBase
        {
            private string m_strSQL;

            public IEnumerable<T> ExecuteSQL<T>(string strSQL, Converter<IDataReader, T> converter)
            {
                // Because this is an iterator, m_strSQL is set only when enumeration starts, not
                // when ExecuteSQL is called.
                m_strSQL = strSQL;
                foreach (IDataReader dataReader in this.Execute())
                {
                    // The converter must read the row immediately, since the same reader moves on
                    // to the next row.
                    yield return converter(dataReader);
                }
            }

            public IEnumerable<IDataReader> ExecuteSQL(string strSQL)
            {
                m_strSQL = strSQL;
                foreach (IDataReader dataReader in this.Execute())
                {
                    yield return dataReader;
                }
            }

            protected override string GetSqlCommand()
            {
                return m_strSQL;
            }
        }

        #endregion
    }
}
