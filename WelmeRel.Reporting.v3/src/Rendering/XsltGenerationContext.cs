using System;

namespace WelmeRel.Reporting.v3.Rendering
{
	/// <summary>
	/// Generation context of a report rendered from a web page: it also carries the page's folder,
	/// where a renderer finds its XSLT and other template files.
	/// </summary>
	public class XsltGenerationContext : ReportGenerationContext
	{
		private readonly string m_strBasePath;

		public XsltGenerationContext(string strBasePath)
		{
			m_strBasePath = strBasePath;
		}

		/// <summary>
		/// Physical path of the folder of the rendering page.
		/// </summary>
		public string BasePath
		{
			get { return m_strBasePath; }
		}
	}
}
