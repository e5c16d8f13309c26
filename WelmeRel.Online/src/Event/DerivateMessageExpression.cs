/*
 * Defines a loadable, non-installable change expression whose settings (compare value, minimum
 * delta Y and denominator) live in a SQL DAO object that the constructor obtains from the factory.
 * The public properties read and write straight through that object, so it is the only store for
 * this instance's settings. The expression offers one template variable, keyed by the locale key
 * of its message field, and resolves that variable as a boolean. Template export and import handle
 * the base data first and then the three settings under matching names.
 */
#region References

using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Message;
using System.Globalization;
using Privitix.Templating;
using Privitix.Reflection;
using Privitix.Text;
using NLog;

#endregion

namespace WelmeRel.Online.Event
{
    [Loadable(Installable = false, Description = "Expression to find abnormalities over time or distance for an analog value")]
    public class DerivateMessageExpression : MessageEventExpression
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public DerivateMessageExpression()
        {
            // Every setting property below goes through the DAO cast of DaoBaseObject, so the
            // object set here holds all settings of this instance.
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetDerivateMessageFieldExpressionDAO());
        }

        public override string Name { get { return "Change Expression"; } }


        // Public Properties

        public double CompareValue
        {
            get { return DAO.CompareValue; }
            set { DAO.CompareValue = value; }
        }
        public double MinDeltaY
        {
            get { return DAO.MinDeltaY; }
            set { DAO.MinDeltaY = value; }
        }

        public DeltaExpressionDenominator Denominator
        {
            get { return DAO.Denominator; }
            set { DAO.Denominator = value; }
        }


        // MessageEventExpression overrides

        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/EventExpressions/DerivateMessageExpressionControl.ascx"; }
        }

        #region Evaluation

        public override bool Evaluate(GateMessage msgCurrent)
        {
            return false;
        }

        private DateTime m_Since(GateMessage msgCurrent)
        {
            DateTime SinceDate=( msgCurrent.TrackPoint != null )? msgCurrent.TrackPoint.UTC : DateTime.UtcNow;
            string state = CustomState;
            if (state != null)
            {
                string[] statePairs = state.Split(',');
                foreach (string kvp in statePairs)
                {
                    string[] keyVal = kvp.Split('=');
                    if (keyVal[0] == "Start" && keyVal.Length==2)
                    {
                        DateTime preSince = DateTime.MinValue;
                        if (DateTime.TryParse(keyVal[1], DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal, out preSince ))
                        {
                            SinceDate = preSince;
                        }
                    }
                }
            }
            return SinceDate;
        }

        public override int GetHashCode()
        {
            // The hash is built from the field ID, compare value, minimum delta Y, denominator and
            // operator joined as text, so instances with equal settings hash alike. Doubles use
            // the current culture's format, so 1.5 becomes "1.5" or "1,5" depending on the thread
            // culture.
            string str = this.MessageFieldID.ToString() + this.CompareValue.ToString() + this.MinDeltaY.ToString() +
                         this.Denominator.ToString() + this.RelationalOperator.ToString();
            return str.GetHashCode();
        }
        #endregion

        // Private properties

        protected DerivateMessageExpressionDAOSQL DAO
        {
            get
            {
                // This is a direct cast, so a DaoBaseObject of any other type throws
                // InvalidCastException here.
                return (DerivateMessageExpressionDAOSQL)base.DaoBaseObject;
            }
        }

        /// <summary>
        /// Variables this expression provides
        /// </summary>
        public override List<TemplateVariable> SupportedVariables
        {
            get
            {
                // The field is looked up on every access, but the list is built only the first
                // time the field is found. After that the list keeps that first locale key, even
                // if MessageFieldID later changes.
                MessageField? mf = MessageFieldReader.GetReader().FindMessageField(this.MessageFieldID);
                if (mf.HasValue)
                {
                    if (m_listSupportedVariables == null)
                    {
                        m_listSupportedVariables = new List<TemplateVariable>();
                        m_listSupportedVariables.Add(new TemplateVariable(mf.Value.LocaleKey, "", typeof(double), ""));
                    }
                }
                
                // Empty if the field was never found, and Resolve then finds no variable.
                return m_listSupportedVariables ?? new List<TemplateVariable>();
            }
        }

        private List<TemplateVariable> m_listSupportedVariables;
        private string m_strMessageFieldLocaleKey;
        /// <summary>
        /// Resolve an unknown variable
        /// </summary>
        /// <param name="p">the template containing the variable</param>
        /// <param name="strVariable">the variable</param>
        /// <returns>The variable or null</returns>
        public override Privitix.Text.TemplateVariable Resolve(Privitix.Text.TemplateParser p, string strVariable)
        {
            List<TemplateVariable> supported = SupportedVariables;
            // Keys are matched regardless of case, using invariant culture rules.
            TemplateVariable tv = (supported == null) ? null : supported.Find(templateVar => templateVar.Key.Equals(strVariable, StringComparison.InvariantCultureIgnoreCase));

            if (tv != null)
            {
                // A found variable is replaced by one named as the template wrote it, with the
                // value "true" and type bool rather than the double declared in
                // SupportedVariables. An unknown name returns null.
                tv = new TemplateVariable(strVariable, "true", typeof(bool));
            }

            return tv;
        }

        // ITemplate implementation
        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            // ImportObjectDataXML reads the same names in the same order, so element names here
            // and there must stay in step.
            base.ExportObjectDataXML(writer, context);
            writer.WriteValue("CompareValue", this.CompareValue);
            writer.WriteValue("MinDeltaY", this.MinDeltaY);
            writer.WriteValue("Denominator", this.Denominator);
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            this.CompareValue = node.ReadValue<double>("CompareValue");
            this.MinDeltaY = node.ReadValue<double>("MinDeltaY");
            this.Denominator = node.ReadValue<DeltaExpressionDenominator>("Denominator");
        }

    }
}
