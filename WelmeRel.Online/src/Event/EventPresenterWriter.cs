/*
 * Edits one presenter record (evaluator ID, name, value) whose fields live in a SQL DAO, and takes
 * part in template export and import. Export writes the evaluator as a GUID from the export
 * context instead of its numeric ID. Import resolves that GUID back to an evaluator and copies the
 * fields. For a record not yet stored, it also removes any existing record with the same evaluator
 * and name, so the imported one takes its place.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Event.DAO;
using Privitix.Templating;
using Privitix.Directory;

namespace WelmeRel.Online.Event
{
    public class EventPresenterWriter : BOItem, ITemplate
    {
        public EventPresenterWriter()
        {
            SetDaoObject(new EventPresenterWriterDAOSQL());
        }

        #region properties

        public int ExpressionEvaluatorID
        {
            get { return DAO.ExpressionEvaluatorID; }
            set { DAO.ExpressionEvaluatorID = value; }
        }

        public string Name
        {
            get { return DAO.Name; }
            set { DAO.Name = value; }
        }

        public string Value
        {
            get { return DAO.Value; }
            set { DAO.Value = value; }
        }
        #endregion

        public void LoadByName(int iExpressionEvaluatorID, string strName)
        {
            DAO.LoadByName(iExpressionEvaluatorID, strName);
        }

        protected virtual EventPresenterWriterDAOSQL DAO
        {
            get { return (EventPresenterWriterDAOSQL)DaoBaseObject; }
        }

        /// <summary>
        /// Static, so records for an evaluator can be cleared without loading a writer; it uses its
        /// own DAO instance.
        /// </summary>
        public static void Clear(int iExpressionEvaluatorID)
        {
            EventPresenterWriterDAOSQL dao = new EventPresenterWriterDAOSQL();
            dao.Clear(iExpressionEvaluatorID);
        }

        #region ITemplate 

        /// <summary>
        /// Loads the evaluator from storage on every read to find its application ID, which is
        /// reported as the template parent.
        /// </summary>
        protected override int ParentObjectID
        {
            get
            {
                EventExpressionEvaluatorWriter expressionEvaluator = new EventExpressionEvaluatorWriter();
                expressionEvaluator.LoadByID(ExpressionEvaluatorID);
                return expressionEvaluator.ApplicationID;
            }
        }

        protected override string ParentObjectType
        {
            get
            {
                // See VehicleTrackerApplication.Type...

                return "WelmeRel.VehicleTracker.VehicleTrackerApplication";
            }
        }

        public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            Guid exeId = context.GetGuid(ExpressionEvaluatorID, typeof(EventExpressionEvaluatorWriter).FullName, false, true);

            writer.WriteValue("ExpressionEvaluatorRef", exeId);
            writer.WriteValue("Name", Name);
            writer.WriteValue("Value", Value);
        }

        public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            EventExpressionEvaluatorWriter exe = (EventExpressionEvaluatorWriter)context.GetRef(new Guid(node.ReadValue<string>("ExpressionEvaluatorRef")), true);
            this.ExpressionEvaluatorID = exe.ID;
            Name = node.ReadValue<string>("Name");
            Value = node.ReadValue<string>("Value");

            // ID 0 means this writer has not been stored yet; a writer that already has an ID
            // skips the name clash check.
            if (ID == 0)
            {
                // New so, we must remove if there is one with the same name that we overwrite...

                EventPresenterWriter w = new EventPresenterWriter();
                w.LoadByName(exe.ID, Name);
                // A lookup whose loaded ID is not positive skips the removal. Otherwise Remove
                // followed by Update deletes the matching record.
                if (w.ID > 0)
                {
                    w.Remove();
                    w.Update();
                }
            }
        }
        #endregion
    }
}
