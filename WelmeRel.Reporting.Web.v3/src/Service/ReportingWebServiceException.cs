using System;
using WelmeRel.Reporting.v3;

namespace WelmeRel.Reporting.Web.v3.Service
{
    /// <summary>
    /// A request to the reporting service that cannot be served (unknown handle, another report
    /// still processing, period too long...).
    /// </summary>
    [Serializable]
    public class ReportingWebServiceException : ReportingException
    {
        public ReportingWebServiceException(string strMessage)
            : base(strMessage)
        {
        }
    }
}
