/*
 * Signals a report break whenever the value of one chosen provider column differs from the
 * previous row's value. The column is picked by name from CustomData, and the UI offers the
 * choices that GetUIValues returns. On each CheckBreak the column is read with PeekEval, and the
 * result is compared with the value remembered from the previous call. SaveState, RestoreState and
 * Reset carry that remembered value and the first-row flag, so a paused run can resume where it
 * stopped.
 */
using Privitix.Web.UI;
using System;
using System.Collections.Generic;
using Privitix.Reflection ;
using WelmeRel.Reporting.v3;

namespace    WelmeRel.Reporting.v3.Provider
   {
    [ Loadable(Installable=false )]
   /// <summary>
   /// Resolution that breaks when there is a change in in monitored column
   /// </summary>
    public class ChangeResolution : Resolution
        {
        private Column m_MonitoringCol = null;
        private object m_oLastValue = null;
        /// <summary>
        /// True until the first value is seen; that value becomes the baseline, so the first row
        /// never counts as a change.
        /// </summary>
        private bool m_bFirst = true;
        

        protected override bool CheckBreak(ReportDataProviderContext context, DataFieldResolver fncResolver)
            {
            bool bResult = false;
            // The monitored column is looked up again on every call, so a new CustomData or column
            // list takes effect at the next row; if no column has that name, no break is reported
            // and the stored value is left alone.
            m_MonitoringCol = Privitix.Collections.Enumerable.FindIf<Column>(this.Provider.Columns,
                delegate(Column c)
                {
                    return (c.Name == CustomData);
                }
                );
           
            if (m_MonitoringCol != null)
            {
                m_MonitoringCol.Context = context;
                // PeekEval saves the column's state, evaluates this row, reads the value and
                // restores the state, so the comparison gets this row's value without advancing
                // the column.
                object oVal = m_MonitoringCol.PeekEval(fncResolver);
                if (m_bFirst)
                {
                    m_bFirst = false;
                    m_oLastValue = oVal;
                }
               
                // A switch between null and non-null counts as a break; two non-null values are
                // compared with Equals, e.g. 5 then 5 gives no break, 5 then 6 gives one, and null
                // then null gives none.
                bResult = (m_oLastValue == null && oVal != null) || (m_oLastValue != null && oVal == null);
                if (!bResult && m_oLastValue != null && oVal != null)
                {
                    bResult = !oVal.Equals(m_oLastValue);
                }
               
             m_oLastValue = oVal;
              
            }
                return bResult;
            }
        public override void  Reset()
           {
            m_bFirst = true;
            m_oLastValue = null;
           }

        public override object SaveState()
            {
            // RestoreState expects the first-row flag at index 0 and the last value at index 1, so
            // the order must stay as it is.
            return new object[] { m_bFirst, m_oLastValue };
            }
        public override void RestoreState(object oState)
            {
            object[] states = oState as object[];
            if (states != null && states.Length == 2)
            {
                if (states[0] is bool)
                {
                    m_bFirst = (bool)states[0];
                }
                // A saved null last value is restored as well, so the next value counts as a change.
                m_oLastValue = states[1];
            }
            }  
        public override string DisplayName
            {
            get
            {
                return "Column value change";
            }
            }


        /// <summary>
        /// The drop-down's choices come from the method named in ValueMethodName.
        /// </summary>
        [UIProperty(DefaultValue = "", Kind=UIPropertyAttribute.ControlKind.DropDownList   ,   Label="Monitor column",    ValueMethodName = "GetUIValues" )]
        public override string CustomData
            {
            get
            {
                return base.CustomData;
            }
            set
            {
                 base.CustomData = value;
            }
            }

        public override bool Multi
            {
            get { 
                return true; 
            }
            }

        public string[] GetUIValues()
        {
            List<string> lstColNames = new List<string>();
            // With no provider attached the list is empty.
            if (Provider != null)
            {
                foreach (Column column in  Provider.Columns )
                {
                    lstColNames.Add(column.Name);
                }
            }
            return lstColNames.ToArray();
        }
        }
    }
