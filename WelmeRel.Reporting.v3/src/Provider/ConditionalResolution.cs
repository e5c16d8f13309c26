/*
 * Breaks a report whenever an expression with bracketed variables switches between true and false.
 * Variables written as [name] are found by a regular expression whenever the expression is set or
 * loaded. On each row CheckBreak replaces each one with the lower-cased value the resolver gives
 * for that name and evaluates the resulting text as a boolean. The last result is kept, offered as
 * the Condition data field and carried through SaveState and RestoreState.
 */
using Privitix.Web.UI;
using System;
using System.Collections.Generic;
using WelmeRel.Online;
using System.Globalization;
using System.Text.RegularExpressions;
using Privitix.Scripting ;
using Privitix.Reflection ;

namespace WelmeRel.Reporting.v3.Provider
{
    [ Loadable(Installable=false )]
    /// <summary>
    /// Resolution that breaks when the result of an expression changes between true and false
    /// </summary>
    public  class ConditionalResolution : Resolution
    {
        #region Variables
        /// <summary>
        /// Pairs of the literal bracketed text and the data field requested for it, in order of
        /// appearance.
        /// </summary>
        private List<KeyValuePair<string, DataField>> m_Variables;
        private DataField[] m_Provides = new DataField[] { new DataField("Condition", typeof(bool)) };
        /// <summary>
        /// Null until the first evaluated row, so the first row only sets the baseline and never
        /// breaks.
        /// </summary>
        private bool? m_bLastEval = null;
        private static System.Globalization.NumberFormatInfo nfi = System.Globalization.NumberFormatInfo.InvariantInfo;
        #endregion

        #region Constructors
        public ConditionalResolution()
        {
        }
        public ConditionalResolution( string strExpression)
        {
            if (strExpression == null) throw new System.ArgumentNullException("strExpression", "strExpression is null.");

            // Only this constructor lower-cases the expression; text set through CustomData or
            // Load is kept as given.
            Expression = strExpression.ToLowerInvariant();

            m_InitExpression();
        }
        #endregion

        #region Public Members
        public override void Load(LoadableType loadableType)
        {
            base.Load(loadableType);
            m_InitExpression();
        }

        protected override bool CheckBreak(ReportDataProviderContext context, DataFieldResolver fncDataResolver)
        {
            bool blBreak = false;

            if (!string.IsNullOrEmpty(Expression))
            {
                string strExpr = Expression;

                foreach (KeyValuePair<string, DataField> variable in m_Variables)
                {
                    object val = fncDataResolver(variable.Value);
                    if (val != null)
                    {
                        // Values are written with invariant formatting, e.g. 12.5 becomes "12.5",
                        // so a culture's decimal comma never reaches the evaluator.
                        string strVal = Convert.ToString(val, nfi).ToLowerInvariant();
                        strExpr = strExpr.Replace(variable.Key, strVal);
                    }
                    else
                    { //We should not break here !
                        // Any variable without a value skips the whole row: no break, and the last
                        // result stays unchanged.
                        return false;
                    }

                   
                }

                bool bEval = Eval.ToBool(strExpr);
                if (!m_bLastEval.HasValue)
                {
                    m_bLastEval = bEval;
                }
                else
                {
                    // A break is reported only on a switch, e.g. true, true, false breaks at the
                    // third row and then takes false as the new baseline.
                    if (bEval != m_bLastEval.Value)
                    {
                        blBreak = true;
                        m_bLastEval = bEval;
                    }
                }
            }
            return blBreak;
        }

        /// <summary>
        /// The last result is left in place, so a reset does not restart the baseline.
        /// </summary>
        public override void Reset()
        {
        }

        public override object ResolveDataField(DataField df)
        {
            object oResult = null;
            if (df.Name == "Condition") {
                // Stays null until a row has been evaluated, since the nullable last result is
                // returned as is.
                oResult = m_bLastEval;
            }
            return oResult;
        }

        public override DataField[] Provides
        {
            get
            {
                return m_Provides;
            }
        }

        public override string DisplayName
        {
            get
            {
                return "Variable condition";
            }
        }
        #endregion

        #region Public Properties
        public string Expression
        {
            get { return CustomData; }
            set { CustomData = value; }
        }

        [UIProperty( Values = new string[] {  }, Kind=UIPropertyAttribute.ControlKind.TextBox,   DefaultValue = "[speed] > 10")]
        public override string CustomData
        {
            get
            {
                return base.CustomData;
            }
            set
            {
                base.CustomData = value;
                // Variables are parsed again on every set, so the list always matches the current
                // text.
                m_InitExpression();
            }
        }
        #endregion

        #region Private Members
        private void m_InitExpression()
        {
            m_Variables = new List<KeyValuePair<string, DataField>>();

            if (!string.IsNullOrEmpty(Expression))
            {
                // Matches brackets holding word characters and spaces, e.g. "[speed] > 10" yields
                // the field name speed; the name is lower-cased, but the replacement key keeps the
                // bracketed text as written.
                Match m = Regex.Match(Expression, @"\[([\w ]+)\]", RegexOptions.CultureInvariant);
                while (m.Success)
                {
                    string strVariable = m.Value.Substring(1, m.Value.Length - 2).ToLowerInvariant();
                    m_Variables.Add(new KeyValuePair<string, DataField>(m.Value, new DataField(strVariable, typeof(object))));

                    m = m.NextMatch();
                }
            }
        }
        #endregion

        #region Save / Restore State
        public override object SaveState()
        {
            object oState = null;
            if (m_bLastEval.HasValue)
            {
                oState = m_bLastEval.Value;
            }
            return oState;
        }
        public override void RestoreState(object oState)
        {
            // A null state leaves the last result as it was.
            if (oState != null)
            {
                m_bLastEval = (bool)oState;
            }
        }
        #endregion
    }
}
