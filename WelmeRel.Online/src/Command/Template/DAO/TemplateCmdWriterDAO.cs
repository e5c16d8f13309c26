/*
 * Saves template command steps. Each write first makes sure a gate command with the step's name
 * and namespace exists and belongs to TemplateCmdExe, and puts that command's ID into the bag. It
 * then writes the step row and copies the saved step ID back into the bag. Step order can be
 * changed only by removing the command and re-adding every step in the new order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.Collections;
using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Online.Command.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Command.Template.DAO {

    /// <summary>
    /// Writes template command steps to the DB tables.
    /// </summary>
    public class TemplateCmdWriterDAO : DAOItem {

        static readonly string TABLE = "template_cmd_step";

        public TemplateCmdWriterDAO()
            : base( TABLE ) {
            // New rows get in-memory IDs counting down from -1: -1, -2, -3 and so on. The value
            // read back after Update becomes the bag's step ID.
            base.DataSet.Tables[TABLE].Columns["template_cmd_step_id"].AutoIncrement = true;
            base.DataSet.Tables[TABLE].Columns["template_cmd_step_id"].AutoIncrementSeed = -1;
            base.DataSet.Tables[TABLE].Columns["template_cmd_step_id"].AutoIncrementStep = -1;
        }

        public override void LoadByID( int iID ) {
            throw new NotImplementedException( "TemplateCmdWriterDAO.LoadByID() The method or operation is not implemented." );
        }

        public void UpdateTemplate( TemplateCmdStepBag bag ) {

            // Update the gate command 
            m_createOrUpdateGateCmd( bag );

            // Retrieve the datarow and update
            string strSQL = "SELECT * FROM template_cmd_step WHERE template_cmd_step_id = " + bag.StepID;
            Fill( strSQL );

            DataRow dataRow = FindRow( TABLE, delegate(DataRow row) {
                return row.RowState != DataRowState.Deleted &&
                    GetInteger( "template_cmd_step_id", row ) == bag.StepID;
            });
            // When no row matches, for example for a bag that was never saved, a new row is
            // written instead, so this call also inserts.
            if ( dataRow == null ) {
                dataRow = base.DataSet.Tables[0].NewRow();
            }

            m_updateTemplateInfo( bag, dataRow );
        }

        public void AddTemplateStep( TemplateCmdStepBag step ) {
            m_createOrUpdateGateCmd( step );
            m_updateTemplateInfo( step, base.DataSet.Tables[0].NewRow() );
        }

        public void RemoveTemplateStep( int stepId ) {
            ExecuteNonQuery( "DELETE FROM template_cmd_step WHERE template_cmd_step_id = " + stepId );
        }

        public void RemoveTemplateSteps( GateCmd gateCmd ) {
            ExecuteNonQuery( "DELETE FROM template_cmd_step WHERE gate_command_id = " + gateCmd.ID );
        }

        /// <summary>
        /// Refuses to delete a command that belongs to another plugin, and treats a missing command
        /// as already removed. The bag's command ID is reset to 0 afterwards.
        /// </summary>
        public void RemoveTemplate( TemplateCmdStepBag bag ) {

            GateCmdDAOSQL gateCmdDAO = GateDAOFactory.GetDAOFactory().GetGateCmdDAO();
            try {
                gateCmdDAO.LoadByName( bag.Protocol, bag.CommandName );
                if ( gateCmdDAO.TypeName != typeof( TemplateCmdExe ).FullName ) {
                    throw new InvalidOperationException( "Command name is already in use by another command plugin." );
                }
                gateCmdDAO.Remove();
                gateCmdDAO.Update();
                bag.SetCommandID( 0 );
            }
            catch ( NotFoundException ) { /* Already removed */ }
        }

        private void m_updateTemplateInfo( TemplateCmdStepBag bag, DataRow dataRow ) {

            SetInteger( dataRow, "gate_command_id", bag.CommandID );
            dataRow["template"] = bag.Template;
            SetStringArrAsCommaSeparatedString( dataRow, "transport", bag.Transport );
            SetString( dataRow, "step_description", bag.StepDescription );

            SetString( dataRow, "ack_regex", bag.AckRegex );
            SetStringArrAsCommaSeparatedString( dataRow, "ack_transport", bag.AckTransports );
            SetInteger( dataRow, "ack_timeout", bag.AckTimeout );
            SetString( dataRow, "ack_timeout_action", bag.AckTimeoutAction.ToString() );
            SetInteger( dataRow, "ack_timeout_retry", bag.AckTimeoutRetry );
            // Only ForceSync is stored as itself; every other mode is written as DoNotCare, which
            // matches how the reader maps the column back.
            SetInteger(dataRow, "queue_execute_mode", bag.QueueExecuteMode == QueueExecuteMode.ForceSync ? (int)QueueExecuteMode.ForceSync : (int)QueueExecuteMode.DoNotCare);

            // New rows are still detached and must be added before Update, while rows loaded by
            // Fill are already in the table.
            if ( dataRow.RowState == DataRowState.Detached )
                base.DataSet.Tables[0].Rows.Add( dataRow );

            Update();
            bag.SetStepID( GetInteger( "template_cmd_step_id", dataRow ) );
        }

        /// <summary>
        /// A missing command is created as an enabled outgoing TemplateCmdExe command. An existing
        /// one keeps its settings except the description, which every step write overwrites. The
        /// type check stops a template from taking over another plugin's command name.
        /// </summary>
        private int m_createOrUpdateGateCmd( TemplateCmdStepBag bag ) {

            GateCmdDAOSQL cmdDAO = GateDAOFactory.GetDAOFactory().GetGateCmdDAO();
            try {
                cmdDAO.LoadByName( bag.Protocol, bag.CommandName );
            }
            catch ( NotFoundException ) {
                cmdDAO.Name = bag.CommandName;
                cmdDAO.Namespace = bag.Protocol;
                cmdDAO.SetAssemblyInfo( typeof( TemplateCmdExe ) );
                cmdDAO.Enabled = true;
                cmdDAO.Outgoing = true;
            }
            cmdDAO.Description = bag.CmdDescription;
            if ( cmdDAO.TypeName != typeof( TemplateCmdExe ).FullName ) {
                throw new InvalidOperationException( "Command name is already in use by another command plugin." );
            }
            cmdDAO.Update();
            bag.SetCommandID( cmdDAO.ID );

            return cmdDAO.ID;
        }

        /// <summary>
        /// Puts step0 just before step1. FindIf counts elements up to the match, so if step1 is
        /// third, iPosition is 3 and step0 goes in at index 2.
        /// </summary>
        public void InsertStepBefore(TemplateCmdStepBag step1, TemplateCmdStepBag step0) {
            TemplateCmdReader cmdReader = new TemplateCmdReader();
            IList<TemplateCmdStepBag> steps = new List<TemplateCmdStepBag>(cmdReader.GetSteps(step0.CommandName, step0.Protocol));

            int iPosition = 0;
            steps.FindIf(delegate(TemplateCmdStepBag el) {
                iPosition++;
                return el.StepID == step1.StepID;
            });
            steps.Insert(iPosition - 1, step0);

            // Replace steps
            m_replaceSteps(step0, steps);
        }

        /// <summary>
        /// Unfortunately, the execution order of the template can't be changes in
        /// any other way than to remove all steps and insert them in the new order.
        /// </summary>
        /// <param name="steps"></param>
        private void m_replaceSteps(TemplateCmdStepBag stepBag, IEnumerable<TemplateCmdStepBag> steps) {
            // After removal, the first step recreates the command and every step gets that one
            // command ID. With no steps, only the removal happens.
            RemoveTemplate(stepBag);

            // We need to insert at least one row into the gate command table since
            // we have published the template.
            bool bFirst = true;
            int commandId = 0;
            foreach (TemplateCmdStepBag newStep in steps) {
                if (bFirst) {
                    commandId = m_createOrUpdateGateCmd(newStep);
                    bFirst = false;
                }

                newStep.SetCommandID(commandId);
                m_updateTemplateInfo(newStep, base.DataSet.Tables[0].NewRow());
            }
        }
    }
}
