// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
namespace Jayrock.Json.Conversion
{
	/// <summary>
	/// A type that reads itself from JSON. Import is called on a new instance with the reader on
	/// the first token of the value, and must move the reader past the whole value.
	/// </summary>
	public interface IJsonImportable
	{
		void Import(ImportContext context, JsonReader reader);
	}
}
