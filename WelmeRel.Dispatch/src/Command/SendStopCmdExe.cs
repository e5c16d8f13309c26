/*
 * Holds the shared behaviour of the _SendStop outgoing commands. It reads the Latitude, Longitude,
 * Text and JobID sentences back into private fields, and when the command completes it marks the
 * matching job status record as confirmed. Subclasses supply the namespace and Commit. DoCompleted
 * depends on JobID having been filled by DoProcessSentence beforehand.
 */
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
using System.Globalization;
using System.Net.Sockets;
using System.Xml.Serialization;


namespace WelmeRel.Dispatch.Command
{
	public abstract class SendStopCmdExe : OutgoingCmd
	{
        public override string Name
        {
            get
            {
                return "_SendStop";
            }
        }

        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        protected double Latitude
        {
            get
            {
                return m_dblLatitude;
            }
        }

        protected double Longitude
        {
            get
            {
                return m_dblLongitude;
            }
        }

        protected string Text
        {
            get
            {
                return m_strText;
            }
        }
        
        protected int JobID
        {
            get
            {
                return m_iJobID;
            }
        }

        private double m_dblLatitude = 0;
        private double m_dblLongitude = 0;
        private string m_strText = null;
        private int m_iJobID = 0;

        protected override void DoProcessSentence (Sentence sentence)
        {
            // Field 1 names the value and field 2 carries it. Any other name, such as Location or
            // GarminTime from the builder, is ignored.
            string strField = sentence.GetField(1);
            string strValue = sentence.GetField(2);

            switch (strField)
            {
                case "Latitude":
                    // Invariant culture lets "51.12345" parse whatever the server locale is. On
                    // failure, TryParse writes 0 into the field.
                    double.TryParse(strValue, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out m_dblLatitude);
                    break;
                case "Longitude":
                    double.TryParse(strValue, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out m_dblLongitude);
                    break;
                case "Text":
                    m_strText = strValue;
                    break;
                case "JobID":
                    // An unparsable JobID leaves 0, and DoCompleted then uses that 0 for its
                    // lookup.
                    int.TryParse(strValue, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out m_iJobID);
                    break;
            }
        }

        /// <summary>
        /// Looks up the status record for this job, the device's owner and the device. An ID of 0
        /// or less means no record was found, and nothing is changed.
        /// </summary>
        protected override void DoCompleted (CmdQueueItem cmdItem)
        {           
            int iUserID = this.OutgoingDevice.DeviceOwnerID;
            int iDeviceID = this.OutgoingDevice.ID;
            
            JobStatusWriter jobWriter = new JobStatusWriter();
            jobWriter.LoadByJob(this.JobID, iUserID, iDeviceID);
            if (jobWriter.ID > 0)
            {
                jobWriter.Confirmed = true;
                jobWriter.Update();
            }
        }

        public override void Begin()
        {
            
        }

        public override void Rollback()
        {

        }
    }
}
