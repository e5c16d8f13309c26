// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;

namespace Jayrock.Json.Conversion
{
	/// <summary>
	/// Marks an import with no target type: AnyType.Value given to ImportContext.Import gives the
	/// value as JsonObject, JsonArray, string, JsonNumber, bool or null.
	/// </summary>
	public sealed class AnyType
	{
		public static readonly Type Value = typeof(AnyType);

		private AnyType()
		{
		}
	}
}
