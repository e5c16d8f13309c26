using System;
using Privitix.Serialization;
using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace WelmeRel.AreaSearch
{
	/// <summary>
	/// Implements IJsonExportable and IJsonImportable to work with Jayrock to export and import to
	/// and from JSON data.
	/// Also implements the Serializable attribute for the Privitix.Serialization library.
	/// </summary>
	[Serialize]
	public class AreaSearchQuery : IJsonImportable, IJsonExportable
	{
		/// <summary>
		/// The id of this AreaSearchQuery.
		/// </summary>
		[Serialize]
		public int QueryId { get; set; }

		/// <summary>
		/// The id of the application to which the queried data belongs.
		/// </summary>
		[Serialize]
		public int AppId { get; set; }

		/// <summary>
		/// The id of the user for which the data is to be queried.
		/// </summary>
		[Serialize]
		public int UserId { get; set; }

		/// <summary>
		/// The view that the query will use for authorization.
		/// </summary>
		[Serialize]
		public int ViewId { get; set; }

		/// <summary>
		/// The starting time of this AreaSearchQuery.
		/// </summary>
		[Serialize]
		public DateTime StartTime { get; set; }

		/// <summary>
		/// The ending time of this AreaSearchQuery.
		/// </summary>
		[Serialize]
		public DateTime EndTime { get; set; }

		/// <summary>
		/// The southern latitude boundary of this AreaSearchquery.
		/// </summary>
		[Serialize]
		public double South { get; set; }

		/// <summary>
		/// The northern latitude boundary of this AreaSearchQuery.
		/// </summary>
		[Serialize]
		public double North { get; set; }

		/// <summary>
		/// The western longitude boundary of this AreaSearchQuery.
		/// </summary>
		[Serialize]
		public double West { get; set; }
		
		/// <summary>
		/// The eastern longitude boundary of this AreaSearchQuery.
		/// </summary>
		[Serialize]
		public double East { get; set; }

		/// <summary>
		/// An optional event rule to evaluate when searching for events.
		/// </summary>
		[Serialize]
		public int EventRuleId { get; set; }

		#region "Json conversion implementation"

		/// <summary>
		/// Calls Serialization.Json.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="reader"></param>
		public void Import(ImportContext context, JsonReader reader) {
			// Both JSON directions delegate to the Privitix serializer, so only members marked
			// [Serialize] are read from or written to JSON.
			Privitix.Serialization.Json.Deserialize(this, reader);
		}

		/// <summary>
		/// Calls Serialization.Json.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="writer"></param>
		public void Export(ExportContext context, JsonWriter writer) {
			Privitix.Serialization.Json.Serialize(this, writer);
		}

		#endregion
	}
}
