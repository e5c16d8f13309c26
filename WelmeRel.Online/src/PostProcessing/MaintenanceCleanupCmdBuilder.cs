/*
 * Builds the _MaintenanceCleanup command for a route, optionally carrying a Started time that
 * MaintenanceCleanupCmdExe reads back to enforce its run-time limit.
 */
using System;
using Privitix.Nmea;

namespace WelmeRel.Online.PostProcessing
{
    public class MaintenanceCleanupCmdBuilder : FRCMD
    {
        public MaintenanceCleanupCmdBuilder(ROUTE route)
            : this(route, DateTime.MinValue)
        {}
        
        public MaintenanceCleanupCmdBuilder(ROUTE route, DateTime dtStarted) 
            : base(null, "_MaintenanceCleanup", ParameterType.Nmea)
        {
            // DateTime.MinValue means no start time, so the one-argument constructor sends no
            // Started value.
            if (dtStarted > DateTime.MinValue)
            {
                AddSentence(new FRVAL("Started", dtStarted));
            }

            SetRoute(route);
        }
    }
}
