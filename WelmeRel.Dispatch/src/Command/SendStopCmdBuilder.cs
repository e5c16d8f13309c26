/*
 * Builds an outgoing _SendStop command for one job and route as a series of named value sentences.
 * The text falls back from the job description to the start location's formatted address, and then
 * to a fixed word. The start time of the first assignment is sent twice: as a UTC value and as a
 * count of seconds from a fixed UTC reference time.
 */
using System;
using Privitix.Reflection;
using Privitix.Message;

using Privitix.Nmea;
using Privitix.DAO;
using Privitix.Geo;

using WelmeRel.Dispatch;
using WelmeRel.Dispatch.DAO;

using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;

using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Message;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3;
using System.ComponentModel;
using System.Net.Sockets;
using System.Xml.Serialization;


namespace WelmeRel.Dispatch.Command
{
    public class SendStopCmdBuilder : FRCMD
    {
        /// <summary>
        /// Sends directly to the device. For example, id 17 gives the route ("device", "17",
        /// "direct").
        /// </summary>
        public SendStopCmdBuilder(int iDeviceID, Job job)
            : this(new ROUTE("device", iDeviceID.ToString(), "direct"), job)
        {
        }

        public SendStopCmdBuilder(ROUTE route, Job job)
            : base(null, "_SendStop", ParameterType.Nmea, 0, null)
        {
            SetRoute(route);

            double latitude = job.StartLocation.Position.Latitude;
            double longitude = job.StartLocation.Position.Longitude;
            string strText;

            if (!String.IsNullOrEmpty(job.Description))
            {
                strText = job.Description;
            }
            else if (!String.IsNullOrEmpty(job.StartLocation.FormattedResult))
            {
                strText = job.StartLocation.FormattedResult;
            }
            else
            {
                strText = "Dispatch";
            }

            int iJobID = job.ID;

            AddSentence(new FRVAL("Latitude", latitude, 5).ToSentence());
            AddSentence(new FRVAL("Longitude", longitude, 5).ToSentence());
            // Text is cut to 255 characters, so a 300-character description sends only its first
            // 255.
            AddSentence(new FRVAL("Text", (strText.Length>255)? strText.Substring(0,255):strText).ToSentence());
            AddSentence(new FRVAL("JobID", iJobID).ToSentence());

            // Location and Destination are added only when the matching address text is set, and
            // the destination coordinates are sent only together with the destination name.
            if (!String.IsNullOrEmpty(job.StartLocation.FormattedResult))
            {
                AddSentence(new FRVAL("Location", job.StartLocation.FormattedResult));
            }
            if (!String.IsNullOrEmpty(job.EndLocation.FormattedResult))
            {
                AddSentence(new FRVAL("Destination", job.EndLocation.FormattedResult));
                AddSentence(new FRVAL("DestinationLatitude", job.EndLocation.Position.Latitude, 5));
                AddSentence(new FRVAL("DestinationLongitude", job.EndLocation.Position.Longitude, 5));
            }

            // The job must carry at least one assignment, and only the first one is used.
            DateTime dtStart = job.Assignments[0].StartTime;
            DateTime garmin_start = new DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);
            // DateTime subtraction ignores Kind, so dtStart must already be UTC. A start exactly
            // one day after the reference time gives 86400 seconds.
            TimeSpan timespan = (dtStart - garmin_start);
            UInt32 seconds = (UInt32)timespan.TotalSeconds;
            
            AddSentence(new FRVAL("GarminTime", seconds.ToString()));
            AddSentence(new FRVAL("UTC", dtStart));
        }
    }
}
