namespace WelmeRel.Reporting.v3.Output
{
	/// <summary>
	/// One output cell: the formatted text and the template column that gives its layout.
	/// </summary>
	public class Cell
	{
		private readonly RegionColumn m_metaColumn;
		private readonly string m_strContent;

		public Cell(RegionColumn metaColumn, string strContent)
		{
			m_metaColumn = metaColumn;
			m_strContent = strContent ?? string.Empty;
		}

		public string Content
		{
			get { return m_strContent; }
		}

		public RegionColumn MetaColumn
		{
			get { return m_metaColumn; }
		}
	}
}
