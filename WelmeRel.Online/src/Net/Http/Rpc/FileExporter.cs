namespace WelmeRel.Online.Net.Http.Rpc
{
	/// <summary>
	/// Interface for exporter object used by FileExport rpc handlers.
	/// </summary>
	public abstract class FileExporter
	{
		/// <summary>
		/// Implement and then add output content to the passed in stream.
		/// </summary>
		/// <param name="stream">Stream for outputting result to</param>
		public abstract void ExportTo(System.IO.Stream stream);

		/// <summary>
		/// Name of file to be used in download.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// Constructor, pass in FileName to be used in download.
		/// </summary>
		/// <param name="strFileName">File name</param>
		public FileExporter(string strFileName)
		{
			// FileName is stored as given, with no null or empty check; the export handler passes
			// it straight into the Content-Disposition header.
			FileName = strFileName;
		}
	}	
}
