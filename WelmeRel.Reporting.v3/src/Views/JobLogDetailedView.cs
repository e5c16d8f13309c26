using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Web;
using WelmeRel.Reporting.v3.Diagnostics;

namespace WelmeRel.Reporting.v3.Views
{
    /// <summary>
    /// Detail for one job log entry: its parameter values and every delivery made for it.
    /// </summary>
    [Serialize]
    public class JobLogDetailedView : ViewBag
    {
        /// <summary>
        /// The job ID
        /// </summary>
        [Serialize("jobId")]
        public int JobID { get; set; }
        /// <summary>
        /// Gets or sets the parameter values of the job
        /// </summary>
        [Serialize]
        public ParameterValuesView Parameters { get; set; }
        /// <summary>
        /// Gets or sets a list of all deliveries
        /// </summary>
        [Serialize]
        public List<DeliveryInfo> Deliveries { get; set; }
    }

}
