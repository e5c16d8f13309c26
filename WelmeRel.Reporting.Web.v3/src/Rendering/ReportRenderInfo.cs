/*
 * Carries which report, definition, renderer and parameters a render request uses, with its ID,
 * DefID, RendID and Param properties marked for serialization under those short names. The report,
 * definition and renderer objects are fetched lazily on the first call to their getters and cached
 * in the instance, so later calls reuse them.
 */
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.DAO;
using WelmeRel.Reporting.v3.Rendering;
using WelmeRel.Reporting.v3;
using Jayrock.Json;

namespace WelmeRel.Reporting.Web.v3.Rendering
{
    [SerializeAttribute()]
    public class ReportRenderInfo
    {
        int m_ID;
        int m_DefID;
        int m_iRendererID;
        
        Dictionary<string, string> m_Parameters;
        Report m_Report;
        IReportRenderer m_Renderer;
        ReportDefinition m_ReportDefinition;

        /// <summary>
        /// Takes the report and its definition ID from the given report, so GetReport returns it
        /// without a lookup.
        /// </summary>
        public ReportRenderInfo(Report report, int iRenderer)
        {
            m_Report = report;
            m_ID = report.ID;
            m_DefID = report.ReportDefinitionID;
            m_iRendererID = iRenderer;
        }
        public ReportRenderInfo()
        {
        }

        [SerializeAttribute("ID")]
        public int ID
        {
            get
            {
                return m_ID;
            }

            set
            {
                m_ID = value;
            }
        }
        [SerializeAttribute("DefID")]
        public int DefID
        {
            get
            {
                return m_DefID;
            }

            set
            {
                m_DefID = value;
            }
        }
        [SerializeAttribute("RendID")]
        public int RendererID
        {
            get
            {
                return m_iRendererID;
            }
            set
            {
                m_iRendererID = value;
            }
        }
        [SerializeAttribute("Param")]
        public Dictionary<string, string> Parameters
        {
            get
            {
                return m_Parameters;
            }
            set
            {
                m_Parameters = value;
            }
        }
        public IReportRenderer GetRenderer()
        {
            if (null == m_Renderer)
            {
                ReportRendererReader rendReader = new ReportRendererReader();
                // Picks the renderer whose ID equals RendererID among all renderers the reader
                // returns.
                m_Renderer = Privitix.Collections.Enumerable.FindIf(rendReader.GetAll(), r => r.ID == m_iRendererID);
                // No match, for example RendererID 0 when the field was never set, falls back to
                // the basic HTML renderer.
                if (null == m_Renderer)
                {
                    // default to Html
                    m_Renderer = new BasicHtmlRenderer();
                }
            }
            return m_Renderer;
        }
        public Report GetReport()
        {
            if (null == m_Report)
            {
                // IDs of zero or less are not looked up, so the result stays null and a later call
                // checks again.
                if (ID > 0)
                {
                    ReportReader repReader = new ReportReader();
                    m_Report = repReader.GetById(ID);
                }
            }
            return m_Report;
        }

        public ReportDefinition GetReportDefinition()
        {
            if (null == m_ReportDefinition)
            {
                ReportDefinitionReader defReader = new ReportDefinitionReader();
                // Unlike GetReport, this looks up DefID without checking that it is positive.
                m_ReportDefinition = defReader.GetById(DefID);
            }
            return m_ReportDefinition;
        }
    }
}
