/*
 * Base page that works out which report to render from the query string and writes it either into
 * the page or as the whole response. GetRenderInfo reads a JSON-serialized ReportRenderInfo from
 * "rpt" or rebuilds one from a stored job given by "job", and GetReport goes through it to the
 * report. DoRenderReport renders via RenderReport, which sets round-trip attributes with the
 * report name before calling the renderer.
 */
namespace WelmeRel.Reporting.Web.v3.Rendering
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Jayrock.Json;
    using Privitix.Serialization;
    using Privitix.Directory;
    using System.Web.UI.WebControls;
    using Privitix.DAO;
    using WelmeRel.Reporting.v3;
    using WelmeRel.Online.Net;

    public class ReportRenderPage : Privitix.Web.UI.PageBase
    {
        ReportRenderInfo m_rri;

        protected virtual void Page_Load(System.Object sender, System.EventArgs e)
        {
            AddClientContextScript();
        }

        public ReportRenderInfo GetRenderInfo()
        {
            // When both keys are present "rpt" wins; when neither is, the field is returned as it
            // stands and may be null.
            if (Request.QueryString["rpt"] != null)
            {
                string strReportRender = Request.QueryString["rpt"];
                // Only this branch caches: the JSON is parsed once per page instance, while the
                // job branch below rebuilds the info on every call.
                if (m_rri == null)
                {
                    if (!string.IsNullOrEmpty(strReportRender))
                    {
                        using (StringReader sIn = new StringReader(strReportRender))
                        {
                            using (JsonReader reader = new JsonTextReader(sIn))
                            {
                                m_rri = Json.Deserialize<ReportRenderInfo>(reader);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Could not find report specification in QueryString");
                    }
                }
            }
            else if (Request.QueryString["job"] != null)
            {
                WelmeRel.Reporting.v3.Job.JobHandle jobHandle = WelmeRel.Reporting.v3.Job.JobHandle.Get(int.Parse(Request.QueryString["job"]));

                ReportReader rptReader = new ReportReader();

                Report report = rptReader.GetById(jobHandle.ReportID);
                jobHandle.Parameters.ForEach((name, parameter) =>
                {
                    // Custom period bounds are converted to the current session's time zone and
                    // wrapped together with that zone in a CustomPeriodParameter2.
                    if (parameter is WelmeRel.Online.Reporting.CustomPeriodParameter)
                    {
                        WelmeRel.Online.Reporting.PeroidicalParameter period = parameter as WelmeRel.Online.Reporting.PeroidicalParameter;
                        parameter = new CustomPeriodParameter2(
                            Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(period.PeriodStart),
                            Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(period.PeriodEnd),
                            Privitix.Directory.Session.CurrentSession.Locale.TimeZone);
                    }
                    // Every job parameter is made visible before being attached to the report
                    // under its stored name.
                    parameter.Visible = true;
                    report.AddParameter(name, parameter);
                }
                ); m_rri = new ReportRenderInfo(report, jobHandle.RendererID);
            }
            return m_rri;
        }

        protected Dictionary<string, string> GetParams()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            if (Request.QueryString["params"] != null)
            {
                string strParams = Request.QueryString["params"];
                // Parses name:value pairs separated by commas: "a:1,b:2,c,d:x:y" gives a=1 and
                // b=2, since c and d:x:y do not split into exactly two parts; a repeated name
                // keeps its last value.
                string[] paramList = strParams.Split(new char[] { ',' });
                foreach (string param in paramList)
                {
                    string[] comp = param.Split(new char[] { ':' });
                    if (comp.Length == 2)
                    {
                        ret[comp[0]] = comp[1];
                    }
                }
            }
            return ret;
        }

        protected WelmeRel.Online.Reporting.ReportParameter GetJsonPeriodParameter(string strQueryString)
        {
            WelmeRel.Online.Reporting.ReportParameter ret = null;

            // An empty or null string returns null; otherwise the JSON is converted to a
            // QueryStringReportPeriodParameter and its ReportParameter returned.
            if (!string.IsNullOrEmpty(strQueryString))
            {
                object jsonObject = Jayrock.Json.Conversion.JsonConvert.Import(typeof(QueryStringReportPeriodParameter), strQueryString);
                if (jsonObject != null)
                {
                    QueryStringReportPeriodParameter qry = jsonObject as QueryStringReportPeriodParameter;
                    ret = qry.ReportParameter;
                }
            }
            return ret;
        }

        public void RenderReport(WelmeRel.Reporting.v3.Report rpt, WelmeRel.Reporting.v3.Rendering.IReportRenderer renderer, Stream outStream)
        {
            // Sets round-trip attributes naming the reporting method and the report before
            // rendering starts.
            DAOFactory.SetRoundTripAttribute("method", "Reporting.v3");
            DAOFactory.SetRoundTripAttribute("report", rpt.Name);
            // The XSLT context gets the physical path of the page's own directory.
            renderer.Render(new WelmeRel.Reporting.v3.Rendering.XsltGenerationContext(Server.MapPath("./")), outStream, rpt);
        }

        public virtual void DoRenderReport(WelmeRel.Reporting.v3.Report report, WelmeRel.Reporting.v3.Rendering.IReportRenderer renderer, Literal htmlOutputContainer)
        {
            // Substring match, so a MIME type such as "text/html; charset=utf-8" is also rendered
            // into the literal.
            if (renderer.OutputInfo.MimeType.Contains("text/html"))
            {
                using (MemoryStream htmlStream = new MemoryStream())
                {
                    using (StreamReader htmlReader = new StreamReader(htmlStream))
                    {
                        RenderReport(report, renderer, htmlStream);

                        // Rendering leaves the stream at its end; rewinding lets the reader return
                        // the whole output.
                        htmlStream.Position = 0;
                        htmlOutputContainer.Text = htmlReader.ReadToEnd();
                    }
                }
            }
            else
            {
                // Non-HTML output replaces the whole response, so anything already buffered is
                // cleared first.
                Response.Clear();
                Response.ContentType = renderer.OutputInfo.MimeType;
                if (renderer.OutputInfo.FileExtension != null)
                {
                    // For report Sales and extension pdf the header reads attachment;
                    // filename=Sales.pdf; with no extension no header is sent.
                    Response.AppendHeader("Content-Disposition", string.Format("attachment; filename={0}.{1}", report.Name, renderer.OutputInfo.FileExtension));
                }

                RenderReport(report, renderer, Response.OutputStream);
                // Ends the request here, so no page markup follows the rendered bytes.
                Response.End();
            }
        }

        protected bool IsEmailConfigured()
        {
            return ProviderManager.IsEmailConfigured();
        }

        protected WelmeRel.Reporting.v3.Report GetReport()
        {
            ReportRenderInfo rri = GetRenderInfo();
            return rri.GetReport();
        }
    }
}
