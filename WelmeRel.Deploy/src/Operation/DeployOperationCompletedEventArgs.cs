/*
 * Carries the result of a deploy operation step to completion handlers. It extends
 * AsyncCompletedEventArgs (error, cancelled flag, user state) with the operation name, its
 * FinishedWhenExecuted flag, the step number, the package ID and a state string. All are set once
 * in the constructor and exposed read-only.
 */
using System;

namespace WelmeRel.Deploy.Operation
{
    using System.ComponentModel;
    
    public class DeployOperationCompletedEventArgs : AsyncCompletedEventArgs
    {
        private string m_strDeployOperationName = null;
        private int m_iStep = 0;
        private int m_iDeployPackageID = 0;
        private bool m_bFinishedWhenExecuted = false;
        private string m_strState = null;

        /// <summary>
        /// strState is kept in this class, while oState goes to the base class as its user state.
        /// The two are unrelated fields.
        /// </summary>
        public DeployOperationCompletedEventArgs(
            Exception error, 
            bool bCancelled,
            string strDeployOperationName,
            bool bFinishedWhenExecuted,
            int iStep,
            int iDeployPackageID,
            string strState,
            object oState)
            : base(error, bCancelled, oState)
        {
            m_strDeployOperationName = strDeployOperationName;
            m_bFinishedWhenExecuted = bFinishedWhenExecuted;
            m_iStep = iStep;
            m_iDeployPackageID = iDeployPackageID;
            m_strState = strState;
        }

        public string DeployOperationName
        {
            get
            {
                return m_strDeployOperationName;
            }
        }

        public bool FinishedWhenExecuted
        {
            get
            {
                return m_bFinishedWhenExecuted;
            }
        }

        public int Step
        {
            get
            {
                return m_iStep;
            }
        }

        public int DeployPackageID
        {
            get
            {
                return m_iDeployPackageID;
            }
        }

        public string State
        {
            get
            {
                return m_strState;
            }
        }
    }
}
