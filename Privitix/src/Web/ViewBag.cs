/*
 * Abstract base whose JSON import passes the instance itself to the shared Json deserializer. It
 * supports import only, with no export.
 */
using Jayrock.Json.Conversion;
using Privitix.Serialization;
using Jayrock.Json;
using Privitix.Validation;

namespace Privitix.Web
{
	public abstract class ViewBag : IJsonImportable, IValidatable
	{
		#region IJsonImportable Members

		public void Import(ImportContext context, JsonReader reader)
		{
			Json.Deserialize(this, reader);
		}

		#endregion
	}
}
