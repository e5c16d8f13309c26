/*
 * Defines two read-only holders: PeriodProcessInfo pairs a processed time with a flag telling
 * whether the period is processed, and CheckpointProcessInfo pairs a key with a process time. Both
 * are set only in their constructors.
 */
using System;
using Privitix.DAO;
using WelmeRel.Online;
using WelmeRel.Reporting.v3.Job;
using Privitix.Collections;
using NLog;
using Privitix.Configuration;
using WelmeRel.Reporting.v3.Provider;
using System.Collections.Concurrent;

namespace WelmeRel.Reporting.v3.Provider
{
    public class PeriodProcessInfo
    {
        bool m_bIsPeriodProcessed;
        DateTime m_dtProcessed;

        /// <summary>
        /// The minProcessed argument becomes Processed, and neither value can change afterwards.
        /// </summary>
        public PeriodProcessInfo(DateTime minProcessed, bool bIsPeriodProcessed)
        {
            this.m_dtProcessed = minProcessed;
            this.m_bIsPeriodProcessed = bIsPeriodProcessed;
        }

        public DateTime Processed { get { return m_dtProcessed; } }

        public bool IsPeriodProcessed { get { return m_bIsPeriodProcessed; } }
    }

    public class CheckpointProcessInfo
    {
        public CheckpointProcessInfo(string strKey, DateTime dtProcessTime)
        {
            this.Key = strKey;
            this.ProcessTime = dtProcessTime;
        }

        public string Key { get; private set; }

        public DateTime ProcessTime { get; private set; }
    }
}
