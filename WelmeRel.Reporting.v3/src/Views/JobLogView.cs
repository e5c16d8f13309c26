using System;
using Privitix.Serialization;
using Privitix.Web;
using Privitix.Directory;

namespace WelmeRel.Reporting.v3.Views
{
    /// <summary>
    /// One row of the job log; the derived properties below are worked out from the stored fields
    /// on each read.
    /// </summary>
    [Serialize]
    public class JobLogView : ViewBag
    {
        /// <summary>
        /// Gets or sets the Job id.
        /// </summary>
        [Serialize("id")]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the job parents id
        /// </summary>
        [Serialize("parentId")]
        public int ParentID { get; set; }

        /// <summary>
        /// Gets the job type
        /// </summary>
        [Serialize]
        public string JobType { get; set; }

        /// <summary>
        /// Gets or sets formatted String with Job type.
        /// </summary>
        [Serialize]
        public string JobTypeFormatted
        {
            get
            {
                // Only a "View" job with SendReport exactly "Yes" is shown as "View+Email".
                if (SendReport == "Yes" && JobType == "View")
                    return JobType + "+Email";
                else
                    return JobType;                    
            }
        }

        /// <summary>
        /// Gets or sets the reports name.
        /// </summary>
        [Serialize]
        public string ReportName { get; set; }

        /// <summary>
        /// Gets or sets the name of the report definition.
        /// </summary>
        [Serialize]
        public string DefinitionName { get; set; }

        /// <summary>
        /// Gets or sets the definition id of the Job.
        /// </summary>
        [Serialize("definitionId")]
        public int DefinitionID { get; set; }

        /// <summary>
        /// Gets or sets the application id of the Job.
        /// </summary>
        [Serialize("appId")]
        public int ApplicationID { get; set; }

        /// <summary>
        /// Gets or sets the application name of the Job.
        /// </summary>
        [Serialize("appName")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets information about the job.
        /// </summary>
        [Serialize]
        public string Message
        {
            get
            {                
                // The checks run in order and the first match wins. No steps, no providers left
                // and a delivery time means delivery happened without processing steps.
                if (Steps == 0 && ProviderDirtyCount == 0 && this.TimeDelivered > DateTime.MinValue)
                    return "Delivered (direct)";

                else if ((Steps == 0 || Steps != CurrentStep) && ProviderDirtyCount == 0 && this.LatestError != null)
                    return this.LatestError;
                else if (Steps == 0)
                    return "Queued";
                else if (Steps == CurrentStep && ProviderDirtyCount == 0)
                    return !string.IsNullOrEmpty(this.LatestError) ? "Delivered (with error)" : "Delivered (processed)";
                else
                    return (Steps == 0 ? "0%" : Math.Round((double)(CurrentStep / (double)Steps * 100), 0) + "% (" + ProviderDirtyCount + " providers left)");
            }
        }

        /// <summary>
        /// Gets or sets the time when the job was added
        /// </summary>
        [Serialize]
        public DateTime TimeAdded { get; set; }

        /// <summary>
        /// Gets or sets a formatted string of a time stamp
        /// </summary>
        [Serialize]
        public string TimeAddedForamtted {
            get {
                // DateTime.MinValue stands for an unset time and is shown as "N/A".
                if (TimeAdded == DateTime.MinValue)
                    return "N/A";
                else
                    return Session.CurrentSession.Locale.FormatDateTime(TimeAdded);
            }
        }

        /// <summary>
        /// Gets or sets the time when the job was delievered
        /// </summary>
        [Serialize]
        public DateTime TimeDelivered { get; set; }

        /// <summary>
        /// Gets or sets formatted string with a datetime
        /// </summary>
        [Serialize]
        public string TimeDeliveredForamtted {
            get {
                if (TimeDelivered == DateTime.MinValue)
                    return "N/A";
                else
                    return Privitix.Directory.Session.CurrentSession.Locale.FormatDateTime(TimeDelivered); 
            }
        }

        /// <summary>
        /// Gets or sets the username of the job originator.
        /// </summary>
        [Serialize]
        public string UserUsername { get; set; }

        /// <summary>
        /// Gets or sets the fullname of the job originator.
        /// </summary>
        [Serialize]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets formatted string with name and username.
        /// </summary>
        [Serialize]
        public string UserNameFormatted
        {
            get
            {
                // A job with no user name is shown as started by "System".
                return string.IsNullOrEmpty(UserName) ? "System" : UserName + "/" + UserUsername;
            }
        }

        /// <summary>
        /// If email should be sent as a part of the job.
        /// </summary>
        [Serialize]
        public string SendReport { get; set; }

        [Serialize]
        public int CurrentStep { get; set; }

        [Serialize]
        public int Steps { get; set; }

        [Serialize]
        public int ProviderDirtyCount { get; set; }

        /// <summary>
        /// true if all providers have been loaded.
        /// </summary>
        [Serialize]
        public bool IsDataReady
        {
            get
            {
                // The data is ready once no provider is left to load.
                return ProviderDirtyCount == 0;
            }
        }

        /// <summary>
        /// Gets or sets the amount of time processing the job required.
        /// </summary>
        [Serialize]
        public int ProcessingTime { get; set; }

        /// <summary>
        /// Gets or sets the amount of time rendering the report required.
        /// </summary>
        [Serialize]
        public int RenderingTime { get; set; }

        /// <summary>
        /// Gets or sets the time when the processing was started.
        /// </summary>
        [Serialize]
        public DateTime ProcessingStarted { get; set; }

        /// <summary>
        /// Gets or sets formatted string of a datestamp when the job interpreting started
        /// </summary>
        [Serialize]
        public string ProcessingStartedForamtted
        {
            get
            {
                if (ProcessingStarted == DateTime.MinValue)
                    return "N/A";
                else
                    return Privitix.Directory.Session.CurrentSession.Locale.FormatDateTime(ProcessingStarted);
            }
        }

        /// <summary>
        /// The time when the rendering was started.
        /// </summary>
        [Serialize]
        public DateTime RenderStarted { get; set; }

        /// <summary>
        /// Gets or sets formatted string of a datestamp when the job rendering started
        /// </summary>
        [Serialize]
        public string RenderStartedForamtted
        {
            get
            {
                if (RenderStarted == DateTime.MinValue)
                    return "N/A";
                else
                    return Privitix.Directory.Session.CurrentSession.Locale.FormatDateTime(RenderStarted);
            }
        }

        /// <summary>
        /// Gets the sum of the rendering and processing times.
        /// </summary>
        [Serialize]
        public int EffectiveTime
        {
            get
            {
                return RenderingTime + ProcessingTime;
            }
        }

        /// <summary>
        /// Gets or sits a formatted time for the effective time
        /// </summary>
        [Serialize]
        public string EffectiveTimeFormatted
        {
            get
            {
                // Shows "N/A" whenever TotalTime is negative, even though the value shown is
                // EffectiveTime.
                if (TotalTime < 0)
                    return "N/A";
                else
                    return Privitix.Directory.Session.CurrentSession.Locale.FormatTimeSpan(TimeSpan.FromSeconds(EffectiveTime), "SHORT_TIME_SPAN");
            }
        }

        /// <summary>
        /// Gets the total time required since the job was added until it was delivered
        /// </summary>
        [Serialize]
        public int TotalTime
        {
            get
            {
                // With no delivery time the error time is the end. With neither set both are
                // MinValue, giving 0; an error time alone gives a large negative number, shown as
                // "N/A".
                return (int)(TimeDelivered == DateTime.MinValue ? (ErrorTime - TimeAdded).TotalSeconds : (TimeDelivered - TimeAdded).TotalSeconds);
            }
        }

        /// <summary>
        /// Gets or sets formatted string of the time required to process the job
        /// </summary>
        [Serialize]
        public string TotalTimeFormatted
        {
            get
            {
                // A negative total is shown as "N/A".
                if (TotalTime < 0)
                    return "N/A";
                else
                    return Privitix.Directory.Session.CurrentSession.Locale.FormatTimeSpan(TimeSpan.FromSeconds(TotalTime), "SHORT_TIME_SPAN");
            }
        }

        /// <summary>
        /// Gets or sets if there were any error while processing the job
        /// </summary>
        [Serialize]
        public string LatestError { get; set; }

        /// <summary>
        /// Gets or sets the time of latest error
        /// </summary>
        [Serialize]
        public DateTime ErrorTime { get; set; }

        /// <summary>
        /// Gets or sets the id of latest command
        /// </summary>
        [Serialize("commandId")]
        public long CommandID { get; set; }

        /// <summary>
        /// Gets or sets the status of the latest command
        /// </summary>
        [Serialize("commandStatus")]
        public int CommandStatus { get; set; }
    }
}
