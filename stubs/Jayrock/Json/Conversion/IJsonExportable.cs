// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
namespace Jayrock.Json.Conversion
{
	/// <summary>
	/// A type that writes itself as one JSON value.
	/// </summary>
	public interface IJsonExportable
	{
		void Export(ExportContext context, JsonWriter writer);
	}
}
