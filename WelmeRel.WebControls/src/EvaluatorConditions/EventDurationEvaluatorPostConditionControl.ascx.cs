/*
 * Edits an evaluator post-condition that holds a minimum event duration and an auto-trigger flag.
 * The user either keeps the default, stored as duration 0, or enters minutes as a decimal number
 * in the session's culture. ToEvaluatorPostCondition converts those minutes to whole seconds and
 * stores them as TimeSpan ticks. FromEvaluatorPostCondition turns stored ticks back into minutes
 * for the text box, and a stored duration of zero selects the default option.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;

using Privitix.Web.UI;
using Privitix.DAO;

using NLog;

using WelmeRel.Online.Event;

namespace WelmeRel.WebControls.EvaluatorConditions
{
    public class EventDurationEvaluatorPostConditionControl : UserControlBase, IEvaluatorPostConditionControl
    {
        protected RadioButton RadioButtonDefault;
        protected RadioButton RadioButtonSpecifyDuration;
        protected HtmlGenericControl DivSpecifyDuration;
        protected TextBox TextBoxMinimumDuration;
        protected CheckBox CheckBoxAutoTrigger;

        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Replaces the whole style attribute when the specify option is checked, so the panel
        /// renders visible with this padding.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (RadioButtonSpecifyDuration.Checked)
            {
                DivSpecifyDuration.Attributes["style"] = "padding: 2px 2px 0px 0px; visibility:visible; display:block;";
            }

            base.OnPreRender(e);
        }

        #region IEvaluatorPostConditionControl Members

        /// <summary>
        /// A positive ID loads the stored record so its identity is kept; a missing record is
        /// logged and the new object is used. Name and RelationalOperator.NOT_EQUAL are set on
        /// every call.
        /// </summary>
        public EvaluatorPostCondition ToEvaluatorPostCondition(int iEvaluatorConditionID)
        {
            EventDurationEvaluatorPostCondition eventDurationEvaluatorPostCondition = new EventDurationEvaluatorPostCondition();
            // Set before loading, so a loaded record's duration replaces it; if parsing below
            // fails, the loaded duration and AutoTrigger stay as they were.
            eventDurationEvaluatorPostCondition.EventDuration = 0;

            if (iEvaluatorConditionID > 0)
            {
                try
                {
                    eventDurationEvaluatorPostCondition.LoadByID(iEvaluatorConditionID);
                }
                catch (NotFoundException nfe)
                {
                    m_nlog.Error("Error loading evaluator having ID:" + iEvaluatorConditionID + ". Message:" + nfe.Message);
                }
            }

            eventDurationEvaluatorPostCondition.Name = "Event duration evaluator post condition";
            eventDurationEvaluatorPostCondition.RelationalOperator = RelationalOperator.NOT_EQUAL;

            if (RadioButtonSpecifyDuration.Checked)
            {
                // read duration (time) from the textbox
                double duration = 0; // expressed and converted in seconds
                
                // NumberStyles.Float with the session culture accepts a sign, an exponent and that
                // culture's decimal separator, e.g. "1,5" under a comma-decimal culture.
                if (!string.IsNullOrEmpty(TextBoxMinimumDuration.Text) && 
                    double.TryParse(TextBoxMinimumDuration.Text.Trim(), NumberStyles.Float, Privitix.Directory.Session.CurrentSession.Locale.CultureInfo, out duration))
                {
                    // convert to ticks (Universal Time zero is 1/1/0001)
                    // add to the postcondition

                    TimeSpan ts = new TimeSpan(0, 0, (int)(duration * 60.0));

                    // Minutes times 60 are cut to whole seconds before becoming ticks: 1.5 gives
                    // 90 s, i.e. 900,000,000 ticks. 0.005 gives 0.3 s, which is cut to 0 and reads
                    // back as the default option.
                    eventDurationEvaluatorPostCondition.EventDuration = ts.Ticks;

                    eventDurationEvaluatorPostCondition.AutoTrigger = CheckBoxAutoTrigger.Checked;
                }
                else
                {
                    m_nlog.Error("The textbox value is not an integer. Using default value 0.");
                }
            }
            else
            {
                // nothing should be added to the post condition
                eventDurationEvaluatorPostCondition.EventDuration = 0;
                eventDurationEvaluatorPostCondition.AutoTrigger = false;
            }


            return eventDurationEvaluatorPostCondition;
        }

        /// <summary>
        /// Rejects null or any other type with ArgumentException after logging it.
        /// </summary>
        public void FromEvaluatorPostCondition(WelmeRel.Online.Event.EvaluatorPostCondition evaluatorPostCondition)
        {
            EventDurationEvaluatorPostCondition eventDurationEvaluatorPostCondition = evaluatorPostCondition as EventDurationEvaluatorPostCondition;

            if (eventDurationEvaluatorPostCondition == null)
            {
                m_nlog.Error("The supplied EvaluatorPostCondition was not of type EventDurationEvaluatorPostCondition");
                throw new System.ArgumentException("The supplied EvaluatorPostCondition was not of type EventDurationEvaluatorPostCondition");
            }

            TimeSpan ts = new TimeSpan(eventDurationEvaluatorPostCondition.EventDuration);
            double dTotalMinutes = 0;

            try {
                // dTotalMinutes receives seconds here; it is divided by 60 only when written to
                // the text box.
                dTotalMinutes = ts.TotalSeconds;

            }
            catch (ArgumentException ae)
            {
                m_nlog.Error("Error binding duration time to control. Message:" + ae.Message);
            }
            catch (System.OverflowException oe)
            {
                m_nlog.Error("Error binding duration time to control. Message:" + oe.Message);
            }
            catch (System.FormatException fe)
            {
                m_nlog.Error("Error binding duration time to control. Message:" + fe.Message);
            }

            // Zero, whether never set or entered as 0, selects the default option and hides the
            // duration panel.
            if (dTotalMinutes == 0)
            {
                RadioButtonDefault.Checked = true;
                RadioButtonSpecifyDuration.Checked = false;
                CheckBoxAutoTrigger.Checked = false;
                DivSpecifyDuration.Attributes["style"] = "padding: 2px 2px 20px 20px; visibility:hidden; display:none;";
                TextBoxMinimumDuration.Text = "0";
            }
            else
            {
                RadioButtonDefault.Checked = false;
                RadioButtonSpecifyDuration.Checked = true;
                CheckBoxAutoTrigger.Checked = eventDurationEvaluatorPostCondition.AutoTrigger;
                DivSpecifyDuration.Attributes["style"] = "padding: 2px 2px 20px 20px; visibility:visible; display:block;";
                // Converts seconds back to minutes in the session culture: 90 s shows as "1.5", or
                // "1,5" under a comma-decimal culture.
                TextBoxMinimumDuration.Text = (dTotalMinutes /60.0).ToString(Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
            }
            
        }

        #endregion
    }
}
