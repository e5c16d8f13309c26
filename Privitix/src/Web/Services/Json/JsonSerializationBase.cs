/*
 * Subclasses get JSON reading and writing by passing themselves to Privitix.Serialization.Json.
 * The Jayrock import and export contexts are not consulted.
 */
using Jayrock.Json.Conversion;
using Privitix.Serialization;
using Jayrock.Json;

namespace Privitix.Web.Services.Json
{
	/// <summary>
	/// Routes Jayrock import and export through the shared Privitix serializer.
	/// </summary>
	public abstract class JsonSerializationBase : IJsonImportable, IJsonExportable
	{
		#region IJsonExportable Members

		public void Export(ExportContext context, JsonWriter writer)
		{
			Privitix.Serialization.Json.Serialize(this, writer);
		}

		#endregion

		#region IJsonImportable Members

		public void Import(ImportContext context, JsonReader reader)
		{
			Privitix.Serialization.Json.Deserialize(this, reader);
		}

		#endregion
	}
}
