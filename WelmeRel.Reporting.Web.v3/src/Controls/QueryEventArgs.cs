/*
 * Carries a query to event handlers with a Cancel flag that starts false; a handler can set it,
 * and the code that raised the event can read it back.
 */
using System;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class QueryEventArgs : EventArgs
    {
        private WelmeRel.Reporting.v3.Query m_Query;
        private bool m_bCancel;

        public QueryEventArgs(WelmeRel.Reporting.v3.Query query)
        {
            m_Query = query;
            m_bCancel = false;
        }

        public bool Cancel
        {
            get
            {
                return m_bCancel;
            }
            set
            {
                m_bCancel = value;
            }
        }

        public WelmeRel.Reporting.v3.Query Query
        {
            get
            {
                return m_Query;
            }
        }

    }
}
