/*
 * Saves and deletes template command steps by passing them to a template-specific DAO set in the
 * constructor. The generic Update is blocked, so callers must use these methods.
 * SetQueueExecutionMode is the one method that writes its own SQL, changing the queue mode on
 * every step row of one command.
 */
using WelmeRel.Online.DAO;
using System;
using GateCmd = WelmeRel.Online.Command.GateCmd;
using WelmeRel.Online.Command.Template.DAO;
using Privitix.DAO;

namespace WelmeRel.Online.Command.Template
{
    public class TemplateCmdWriter : BOItem
    {
        public TemplateCmdWriter()
        {
            this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetTemplateCmdWriterDAO());
        }

        public void UpdateTemplate(TemplateCmdStepBag templBag)
        {
            this.m_DAO.UpdateTemplate(templBag);
        }

        public void AddTemplateStep(TemplateCmdStepBag step)
        {
            this.m_DAO.AddTemplateStep(step);
        }

        /// <summary>
        /// A command id of 0 or less leaves the rows unchanged. canQueue true stores ForceSync and
        /// false stores DoNotCare, written as the integer value of the enum.
        /// </summary>
        public void SetQueueExecutionMode(Int32 iCommandID, Boolean canQueue)
        {
            if (iCommandID > 0)
            {
								//Inverted for backward compatability
                Privitix.Message.QueueExecuteMode mode = canQueue ? Privitix.Message.QueueExecuteMode.ForceSync : Privitix.Message.QueueExecuteMode.DoNotCare;

                // Values are concatenated, not parameterized; both are integers, so no text
                // reaches the SQL.
                this.m_DAO.ExecuteNonQuery("UPDATE template_cmd_step SET queue_execute_mode = " + (int)mode + " WHERE gate_command_id = " + iCommandID);
            }
        }

        public void RemoveTemplate(TemplateCmdStepBag templBag)
        {
            this.m_DAO.RemoveTemplate(templBag);
        }

        /// <summary>
        /// Only the StepID of the bag is passed on, so the other values in the bag play no part in
        /// the removal.
        /// </summary>
        public void RemoveTemplateStep(TemplateCmdStepBag step)
        {
            this.m_DAO.RemoveTemplateStep(step.StepID);
        }

				public void RemoveTemplateSteps(GateCmd gateCmd)
				{
					this.m_DAO.RemoveTemplateSteps(gateCmd);
				}

        public void RemoveTemplateStep(Int32 stepId)
        {
            this.m_DAO.RemoveTemplateStep(stepId);
        }

        public void InsertStepBefore(TemplateCmdStepBag step1, TemplateCmdStepBag step0)
        {
            this.m_DAO.InsertStepBefore(step1, step0);
        }

        /// <summary>
        /// Steps are saved only through the template-specific methods.
        /// </summary>
        public override void Update()
        {
            throw new InvalidOperationException("Use UpdateTemplate");
        }

        /// <summary>
        /// Casts the object set in the constructor, so a DaoBaseObject of any other type throws
        /// InvalidCastException on first use.
        /// </summary>
        TemplateCmdWriterDAO m_DAO
        {
            get { return (TemplateCmdWriterDAO)this.DaoBaseObject; }
        }
    }
}
