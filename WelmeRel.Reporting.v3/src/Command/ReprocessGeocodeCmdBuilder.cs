/*
 * Builds a "_ReprocessGeocode" command by looking up the command user and its "_CMDDEVICE" device,
 * routing the command to that device over tcp, and adding one named value per parameter. Event
 * rule and user IDs each become their own repeated value, and the dates are sent as tick counts in
 * strings; these names are the ones ReprocessGeocodeCmdExe parses.
 */
using System;
using System.Collections.Generic;

using Privitix.Nmea;

using WelmeRel.Online;

namespace WelmeRel.Reporting.v3.Command
{
    public class ReprocessGeocodeCmdBuilder : FRCMD
    {
        public ReprocessGeocodeCmdBuilder(
            int iApplicationID,
            int iReportDataProviderID,
            DateTime dtFrom,
            DateTime dtTo,
            List<int> lstEventRuleIDs,
            List<int> lstUserIDs) : base(null, "_ReprocessGeocode", ParameterType.Nmea, 0, null)
        {

            GateUser gateUser = new GateUser();
            // Prepare command sentence

            gateUser.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);

            WelmeRel.Online.Directory.Device cmdDevice = new WelmeRel.Online.Directory.Device();
            // The device has to be loaded here because its ID is needed to build the route on the
            // next step.
            cmdDevice.LoadByNameAndOwner("_CMDDEVICE", gateUser);

            SetRoute(new ROUTE("device", cmdDevice.ID.ToString(), "tcp"));

            AddSentence(new FRVAL("ApplicationID", iApplicationID));
            AddSentence(new FRVAL("ReportDataProviderID", iReportDataProviderID));
            // Ticks carry no DateTimeKind, and the executor rebuilds both dates as UTC whatever
            // kind was passed in.
            AddSentence(new FRVAL("From", dtFrom.Ticks.ToString()));
            AddSentence(new FRVAL("To", dtTo.Ticks.ToString()));



            // An empty list adds no sentences, and the executor treats that as no event rule
            // filter.
            foreach (int EventRuleID in lstEventRuleIDs)
            {
                AddSentence(new FRVAL("EventRuleID", EventRuleID));
            }

            foreach (int UserID in lstUserIDs)
            {
                AddSentence(new FRVAL("UserID", UserID));
            }
        }
    }
}
