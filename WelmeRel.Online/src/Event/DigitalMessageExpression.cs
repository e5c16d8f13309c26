/*
 * Defines an installable expression that tests a boolean message record against a stored compare
 * value, which is kept in a SQL DAO object set by the constructor. Evaluate finds the record for
 * the configured field and, only when its data type is bool, compares it under EQUAL or NOT_EQUAL.
 * The operator setter rejects the four ordering operators. The last boolean read is kept in
 * m_bValue and handed out by Resolve as the value of any supported template variable. Install is
 * overridden to do nothing.
 */
#region References

using System;
using System.Collections.Generic;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Message;
using Privitix.Templating;
using Privitix.Message;
using WelmeRel.Online.Event.DAO;
using Privitix.Text;
using Privitix.Reflection;
using System.Globalization;

#endregion

namespace WelmeRel.Online.Event
{
    [Loadable(Installable = true, Description = "Expressions evaluating incoming digital message records")]
    public class DigitalMessageExpression : MessageEventExpression
    {
        #region Private
        private List<TemplateVariable> m_listSupportedVariables = null;
        /// <summary>
        /// This field is written only by Evaluate when a bool record is found. It therefore keeps
        /// the value from the last such message, or false before any.
        /// </summary>
        private Boolean m_bValue = false;
        #endregion

        #region Constructors

        public DigitalMessageExpression()
        {
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetDigitalMessageFieldExpressionDAO());
        }

        #endregion

        #region Public

        #region Evalute Expression

        public override bool Evaluate(GateMessage currentGateMessage)
        {
            bool bRet = false;

            // The result stays false when the message has no record for the field, when the
            // record's data is not bool, or when the operator is neither EQUAL nor NOT_EQUAL.
            GateMessageRecord msgRecord = currentGateMessage.GetRecordByMessageField(this.MessageFieldID);
            if (msgRecord != null)
            {
                if ( msgRecord.RecordData.DataType.Equals(typeof(bool)) )
                {
                    // The value is stored before comparing so that a later Resolve reports the
                    // value just tested.
                    m_bValue = (bool)msgRecord.RecordData.Data;
                    switch (this.RelationalOperator)
                    {
                        case RelationalOperator.EQUAL:
                            {
                                bRet = this.CompareValue == m_bValue;
                            }
                            break;
                        case RelationalOperator.NOT_EQUAL:
                            {
                                bRet = this.CompareValue != m_bValue;
                            }
                            break;
                    }
                }
            }

            return bRet;
        }

        #endregion
        public bool CompareValue
        {
            get { return DAO.CompareValue; }
            set { DAO.CompareValue = value; }
        }
        #endregion

        // MessageFieldEventExpression overrides
        #region MessageFieldEventExpression overrides

        public override RelationalOperator RelationalOperator
        {
            get
            {
                return base.RelationalOperator;
            }
            set
            {
                // Setting GREATER, GREATER_OR_EQUAL, LESS or LESS_OR_EQUAL throws; for example,
                // GREATER gives "GREATER is not a valid operator for this Expression". Every other
                // operator is passed to the base property.
                if (value == RelationalOperator.GREATER ||
                    value == RelationalOperator.GREATER_OR_EQUAL ||
                    value == RelationalOperator.LESS ||
                    value == RelationalOperator.LESS_OR_EQUAL)
                {
                    throw new InvalidOperationException(string.Format("{0} is not a valid operator for this Expression", value.ToString()));
                }
                else
                {
                    base.RelationalOperator = value;
                }
            }
        }

        public override string Name { get { return "Digital Expression"; } }

        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/EventExpressions/DigitalMessageExpressionControl.ascx"; }
        }

        public override void Install(LoadableType typeInfo)
        {
            //Override to skip base.Install
        }

        #region Evaluation

        public override int GetHashCode()
        {
            // Bool text is "True" or "False", so an ID printing as 7, with true and EQUAL, hashes
            // the string "7TrueEQUAL".
            string str = this.MessageFieldID.ToString() + this.CompareValue.ToString() + this.RelationalOperator.ToString();

            return str.GetHashCode();
        }
        #endregion

        #endregion


        // Private properties

        #region Private properties

        protected virtual DigitalMessageExpressionDAOSQL DAO
        {
            get
            {
                // This is a direct cast, so a DaoBaseObject of another type throws
                // InvalidCastException.
                return (DigitalMessageExpressionDAOSQL)base.DaoBaseObject;
            }
        }

        #region ITemplate members
        public override TemplateVariable Resolve(Privitix.Text.TemplateParser p, string strVariable)
        {
            // Keys are matched ignoring case. The returned copy keeps the supported variable's
            // key, type, description and measure key, but takes its value from m_bValue written as
            // "True" or "False".
            TemplateVariable tv = SupportedVariables.Find(var=>var.Key.Equals(strVariable, StringComparison.InvariantCultureIgnoreCase));
            if (tv != null)
            {
                return new TemplateVariable(tv.Key, m_bValue.ToString(NumberFormatInfo.InvariantInfo) , tv.ValueType, tv.Description, tv.MeasureKey);
            }
            return null;
        }

        #endregion


        // ITemplate implementation

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            // The base data is written first, and ImportObjectDataXML reads "CompareValue" back
            // after the base in the same order.
            writer.WriteValue("CompareValue", this.CompareValue);
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            this.CompareValue = node.ReadValue<Boolean>("CompareValue");
        }

        #endregion
    }
}
