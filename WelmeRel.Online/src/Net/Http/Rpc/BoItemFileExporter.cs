/*
 * File exporter that writes a BOItem to a stream through a TemplateExporter. It uses the template
 * type given at construction, or TemplateType.Default with the two-argument constructor, and
 * passes the file name to the FileExporter base.
 */
using System.IO;
using Privitix.DAO;
using Privitix.Templating;

namespace WelmeRel.Online.Net.Http.Rpc
{
    public class BOItemFileExporter : FileExporter
    {
        private readonly BOItem m_boItem;
        readonly TemplateType m_templateType;

        public BOItemFileExporter(BOItem boItem, string strFileName)
            : this(boItem, strFileName, TemplateType.Default)
        {
        }


        public BOItemFileExporter(BOItem boItem, string strFileName, TemplateType templateType)
            : base(strFileName)
        {
            m_boItem = boItem;
            m_templateType = templateType;
        }

        override public void ExportTo(Stream stream)
        {
            TemplateExporter te = new TemplateExporter(m_boItem);
            te.Export(stream, m_templateType);
        }
    }
}
