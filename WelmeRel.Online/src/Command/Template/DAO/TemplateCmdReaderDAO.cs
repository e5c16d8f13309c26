using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using Privitix.Message;
using NLog;

namespace WelmeRel.Online.Command.Template.DAO {

    /// <summary>
    /// Reads template command steps from the DB tables.
    /// </summary>
    public class TemplateCmdReaderDAO : DAOReaderBase {

        /// <summary>
        /// Holds the SQL of the last query. Only one query runs at a time per instance, because
        /// GetSqlCommand reads this field.
        /// </summary>
        private string m_strSQL = null;

        /// <summary>
        /// Returns a collection of steps based on the gate command id.
        /// </summary>
        /// <param name="iGateCommandID"></param>
        /// <returns></returns>
        public IEnumerable<TemplateCmdStepBag> GetSteps( int iGateCommandID ) {
            m_strSQL = "SELECT * FROM template_cmd_step tcs INNER JOIN gate_command gc ON tcs.gate_command_id = gc.gate_command_id WHERE gc.gate_command_id = " + iGateCommandID;
            // The rows are read here, so a later call that reassigns the SQL does not
            // change this result.
            return new List<TemplateCmdStepBag>( m_Execute() );
        }

        /// <summary>
        /// Returns a collection of steps based on the command name and protocol.
        /// </summary>
        /// <param name="strCommandName"></param>
        /// <returns></returns>
        public IEnumerable<TemplateCmdStepBag> GetSteps( string strCommandName, string strProtocol ) {
            m_strSQL = @"SELECT * FROM template_cmd_step tcs INNER JOIN gate_command gc ON tcs.gate_command_id = gc.gate_command_id  " +
                @"WHERE gc.name = '" + EscapeString( strCommandName ) + "' AND  gc.namespace = '" + EscapeString( strProtocol ) + "'";
            return new List<TemplateCmdStepBag>( m_Execute() );
        }

        /// <summary>
        /// Based on the protocol and the command name it calls the SQL service
        /// for retrieving the number of steps in the command.
        /// </summary>
        /// <param name="strProtocol"></param>
        /// <param name="strCommandName"></param>
        /// <returns></returns>
        public int GetStepCount( string strProtocol, string strCommandName ) {
            int iCount = 0;
            m_strSQL = @"SELECT COUNT(*) AS count FROM template_cmd_step tcs INNER JOIN gate_command gc ON tcs.gate_command_id = gc.gate_command_id  " +
                @"WHERE gc.name = '" + EscapeString( strCommandName ) + "' AND  gc.namespace = '" + EscapeString( strProtocol ) + "'";

            foreach ( IDataReader reader in Execute() ) {
                // The COUNT row is read from the reader's current row. Only the first row is used.
                iCount = GetInteger( "count" );
                break;
            }
            return iCount;
        }

        /// <summary>
        /// Get the step count of the specified gate command id
        /// </summary>
        /// <param name="iGateCommandID"></param>
        /// <returns></returns>
        public int GetStepCount( int iGateCommandID ) {
            int iCount = 0;
            m_strSQL = @"SELECT COUNT(*) AS count FROM template_cmd_step tcs INNER JOIN gate_command gc ON tcs.gate_command_id = gc.gate_command_id  " +
                @"WHERE gc.gate_command_id = " + iGateCommandID;

            foreach ( IDataReader reader in Execute() ) {
                iCount = GetInteger( "count" );
                break;
            }
            return iCount;
        }

        public TemplateCmdStepBag GetStepByID( int iStepID ) {
            m_strSQL = "SELECT * FROM template_cmd_step tcs INNER JOIN gate_command gc ON tcs.gate_command_id = gc.gate_command_id WHERE tcs.template_cmd_step_id = " + iStepID;
            TemplateCmdStepBag bag = null;
            foreach ( IDataReader reader in Execute() ) {
                // Returns null when no step matches the ID.
                bag = m_createBag();
                break;
            }
            return bag;
        }

        private TemplateCmdStepBag m_createBag() {

            string[] arrTransports = null;
            // The comma-joined column is split back into an array. For example, "sms,gprs" becomes
            // two entries, and a NULL column stays null.
            string transports = GetString( "transport" );
            if ( transports != null )
                arrTransports = transports.Split( ',' );

            string[] arrAckTransports = null;
            string ackTransports = GetString( "ack_transport" );
            if ( ackTransports != null )
                arrAckTransports = ackTransports.Split( ',' );

            string strAckTimeoutAction = GetString( "ack_timeout_action" );
            // Empty or missing defaults to CancelCmd. An unknown name makes Enum.Parse throw.
            AckTimeoutAction ackTimeoutAction = string.IsNullOrEmpty(strAckTimeoutAction) ? AckTimeoutAction.CancelCmd: (AckTimeoutAction) Enum.Parse( typeof( AckTimeoutAction ), strAckTimeoutAction );

            int iAckTimeoutRetry = GetInteger( "ack_timeout_retry" );
            // Zero or negative retries are raised to 1, so at least one attempt is made.
            iAckTimeoutRetry = iAckTimeoutRetry > 0 ? iAckTimeoutRetry : 1;

            // Any stored value other than ForceSync, including NULL, reads as DoNotCare.
            var iQueueExecuteMode = IsDBNull( "queue_execute_mode" ) ? QueueExecuteMode.DoNotCare : ( GetInteger( "queue_execute_mode" ) == (int) QueueExecuteMode.ForceSync ? QueueExecuteMode.ForceSync : QueueExecuteMode.DoNotCare );

            TemplateCmdStepBag bag = (TemplateCmdStepBag) TemplateCmdStepBag.Create( GetInteger( "template_cmd_step_id" ), GetInteger( "gate_command_id" ), GetString( "namespace" ) )
                .CommandName( GetString( "name" ) )
                .Template( GetString( "template" ) )
                .Transport( arrTransports )
                .CmdDescription( GetString( "description" ) )
                .StepDescription( GetString( "step_description" ) )
                .AckRegex( GetString( "ack_regex" ) )
                .AckTransport( arrAckTransports )
                .AckTimeout( GetInteger( "ack_timeout" ), ackTimeoutAction, iAckTimeoutRetry )
                .QueueExecuteMode( iQueueExecuteMode );

            return bag;
        }

        private IEnumerable<TemplateCmdStepBag> m_Execute() {
            foreach ( var reader in Execute() ) {
                // m_createBag reads the reader's current row, so each bag has to be built before
                // the reader moves on.
                yield return m_createBag();
            }
        }

        protected override string GetSqlCommand() {
            return m_strSQL;
        }
    }
}
