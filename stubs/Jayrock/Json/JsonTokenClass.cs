// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
namespace Jayrock.Json
{
	/// <summary>
	/// Kind of the token a JsonReader stands on. BOF before the first Read, EOF after the last token.
	/// </summary>
	public enum JsonTokenClass
	{
		BOF,
		EOF,
		Null,
		Boolean,
		Number,
		String,
		Member,
		Object,
		EndObject,
		Array,
		EndArray
	}
}
