namespace Privitix.Templating
{
	/// <summary>
	/// Summary description for ITemplateFinalizer.
	/// </summary>
	public interface ITemplateFinalizer : ITemplate
	{
		/// <summary>
		/// Runs once the object data has been imported.
		/// </summary>
		void FinalizeImport();
	}
}
