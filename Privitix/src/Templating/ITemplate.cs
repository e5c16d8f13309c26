namespace Privitix.Templating
{
	/// <summary>
	/// An object that can be exported to and imported from a template.
	/// </summary>
	public interface ITemplate
	{
		/// <summary>
		/// Export and import of object data must stay symmetric so that a template round-trips.
		/// </summary>
		void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context);

		void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context);
	}
}
