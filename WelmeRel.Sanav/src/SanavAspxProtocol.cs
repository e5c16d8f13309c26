/*
 * Reads device reports carried in the query string of an ASP.NET request. The IMEI comes from the
 * imei parameter, and no username or password is taken. ParseGateMessage decodes the query through
 * a new SanavReportParser into a SendMessage tagged with StringID.
 */
using System;
using System.Web;

using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Net.Aspx;
using WelmeRel.Online.Net;

namespace WelmeRel.Sanav
{
    public class SanavAspxProtocol : AspxProtocol
    {
        public SanavAspxProtocol(NmeaConnection nmeaConn)
            : base(nmeaConn)
        { }

        protected override string ParseIMEI(HttpRequest request)
        {
            return request.QueryString["imei"];
        }

        protected override string ParseUsername(HttpRequest request)
        {
            return null;
        }

        protected override string ParsePassword(HttpRequest request)
        {
            return null;
        }

        protected override SendMessage ParseGateMessage(HttpRequest request)
        {
            // Just to make sure the incoming data is not encoded.
            SanavReportParser sanavparser = new SanavReportParser();
            // Url.Query keeps its leading '?', so the parser receives the question mark followed
            // by the decoded parameters.
            string data = Uri.UnescapeDataString(request.Url.Query);
            sanavparser.Write(data);

            SanavReport report = null;
            report = sanavparser.NextReport();

            if (report != null)
            {
                SendMessage sg = new SendMessage(report.TrackPoint, StringID);
                // Each status key becomes a record carrying its value, flags as 1 or 0, followed by
                // one Speed record.
                foreach(string key in report.Status.Keys)
                {
                    object value = report.Status[key];
                    // Invariant culture keeps a value like 3.5 as "3.5" whatever the server
                    // locale.
                    sg.AddMessageRecord(key, value is bool ? FRVAL.ToField((bool)value) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                sg.AddMessageRecord("Speed", report.TrackPoint.Velocity.GroundSpeed, 2);
                return sg;
            }

            // A query the parser cannot turn into a report raises NmeaFormatException instead of
            // returning null.
            throw new NmeaFormatException("Unknown report format.");
        }


        public override string StringID
        {
            get { return "Sanav"; }
        }
    }
}
