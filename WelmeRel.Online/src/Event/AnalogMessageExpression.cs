/*
 * Evaluates one analog field of an incoming gate message against a configured number using a
 * relational operator, and exposes the last value read as a template variable. Evaluate finds the
 * record for MessageFieldID, converts its data to a double, stores it in m_dblValue and compares
 * it with CompareValue. Resolve later reads that stored value, so it reflects the most recent
 * evaluation. CompareValue is kept in the DAO object set by the constructor, and it is also the
 * one setting that the template export and import add to the base data.
 */
using System;
using System.Collections.Generic;

using Privitix.Localization;
using Privitix.Reflection;
using Privitix.Text;


using WelmeRel.Online.DAO;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Message;
using System.Web;
using Privitix.Templating;
using Privitix.Directory;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Analog message record event evaluator 
    /// </summary>
    [Loadable(Installable=true, Description="Expressions evaluating incoming analog message records")]
    public class AnalogMessageExpression : MessageEventExpression
    {
        #region Init
        //******************************************************************
        //   Init
        //******************************************************************

        /// <summary>
        /// 
        /// Constructor for AnalogMessageExpression.
        /// 
        /// </summary>
        public AnalogMessageExpression()
        {            
            // The DAO property casts this object to AnalogMessageExpressionDAOSQL on every access,
            // so CompareValue works only if the factory returns that type; any other type throws
            // InvalidCastException.
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetAnalogMessageFieldExpressionDAO());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Evaluating run from EventExpressionEvaluator
        /// </summary>
        /// <returns></returns>
        public override bool Evaluate(GateMessage currentGateMessage)
        {
            // A null record is passed on unchanged, and m_EvaluateRecord turns it into false.
            GateMessageRecord rec = currentGateMessage.GetRecordByMessageField(this.MessageFieldID);
            return m_EvaluateRecord(rec);
        }

        /// <summary>
        /// Evaluates GateMessageRecord for this expression.
        /// </summary>
        /// <param name="rec">Message record to use.</param>
        /// <returns>True if true.</returns>
        private bool m_EvaluateRecord(GateMessageRecord rec)
        {
            // When the record is null, m_dblValue is left untouched, so Resolve keeps reporting
            // the value from the previous evaluation (or 0 if none ran yet).
            if (rec != null)
            {
                // The converted value is stored before the comparison so template variables can
                // show the measured value that triggered the event.
                m_dblValue = Convert.ToDouble(rec.RecordData.Data);
                return m_CheckValue(m_dblValue);
            }
            else
                return false;
        }

        /// <summary>
        /// Compares exactly, with no tolerance: for value 12.5 and CompareValue 10, GREATER gives
        /// true and EQUAL false; an operator not listed falls to default and yields false.
        /// </summary>
        private bool m_CheckValue(double dblValue)
        {
            bool boolCheck = false;

            double dblCompareValue = this.CompareValue;

            switch (RelationalOperator)
            {
                case RelationalOperator.EQUAL:
                    boolCheck = (dblValue == dblCompareValue); break;                              
                
                case RelationalOperator.GREATER:                                
                    boolCheck = (dblValue > dblCompareValue); break;

                case RelationalOperator.GREATER_OR_EQUAL:
                    boolCheck = (dblValue >= dblCompareValue); break;

                case RelationalOperator.LESS:
                    boolCheck = (dblValue < dblCompareValue); break;
                
                case RelationalOperator.LESS_OR_EQUAL:                  
                    boolCheck = (dblValue <= dblCompareValue); break;                
                
                case RelationalOperator.NOT_EQUAL:
                    boolCheck = (dblValue != dblCompareValue); break;                
                
                default :                    
                    break;
            }

            return boolCheck;
        }

        #endregion

        #region Properties

        //******************************************************************
        //   Properties
        //******************************************************************

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        public double CompareValue
        {
            get{ return DAO.CompareValue; }
            set{ DAO.CompareValue = value; }
        }

        public override string Name
        {
            get { return "Analog Expression"; }
        }


        public override string VirtualASCXFilePath
        {
            get
            {
                return "~/WebControls/EventExpressions/AnalogMessageExpressionControl.ascx";
            }
        }

        /// <summary>
        /// The Install method executed when/if this class is installed.
        /// </summary>
        /// <param name="typeInfo"></param>
        public override void Install(LoadableType typeInfo)
        {                       
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Returns current DAOObject
        /// </summary>
        protected AnalogMessageExpressionDAOSQL DAO
        {
            get { return (AnalogMessageExpressionDAOSQL)DaoBaseObject; }
        }

        /// <summary>
        /// Returns current hashcode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Two expressions with the same compare value, operator and field ID produce the same
            // string and therefore the same hash.
            string strString = CompareValue.ToString() + RelationalOperator.ToString() + MessageFieldID.ToString();
            return strString.GetHashCode();
        }

        #endregion

        private double m_dblValue = default(double);
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Matches the requested name against SupportedVariables case-insensitively and returns a
        /// copy whose value is m_dblValue formatted with the invariant culture, e.g. 3.5 becomes
        /// "3.5" whatever the session locale; unknown names return null.
        /// </summary>
        public override TemplateVariable Resolve(TemplateParser p, string strVariable)
        {
            TemplateVariable variable = SupportedVariables.Find(var => var.Key.Equals(strVariable, StringComparison.InvariantCultureIgnoreCase));
            if (variable != null)
            {
                return new TemplateVariable(variable.Key, m_dblValue.ToString(System.Globalization.NumberFormatInfo.InvariantInfo), variable.ValueType, variable.Description,
                    variable.MeasureKey);
            }
            return null;
        }

        List<TemplateVariable> m_listSupportedVariables;

        #region TemplateExportableObject Members

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            // The key "CompareValue" must match the one ImportObjectDataXML reads.
            writer.WriteValue("CompareValue", this.CompareValue);
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            // Base data is imported first, then CompareValue is written through to the DAO.
            this.CompareValue = node.ReadValue<double>("CompareValue");
        }

        #endregion
    }
}
