using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.Rendering
{
	/// <summary>
	/// What a renderer produces: its MIME type and the file extension of the result.
	/// </summary>
	[Serialize]
	public class OutputInfo
	{
		private readonly string m_strMimeType;
		private readonly string m_strFileExtension;

		public OutputInfo(string strMimeType, string strFileExtension)
		{
			m_strMimeType = strMimeType;
			m_strFileExtension = strFileExtension;
		}

		[Serialize]
		public string MimeType
		{
			get { return m_strMimeType; }
		}

		[Serialize]
		public string FileExtension
		{
			get { return m_strFileExtension; }
		}
	}
}
