using System.Collections.Generic;
using Privitix.Message.DAO;
using Privitix.Reflection;

namespace Privitix.Message {
	/// <summary>
	/// Message provider reader
	/// Searches and gets message providers for .NET Reflection
	/// </summary>
	public class ProviderReader : TypeInstanceReader {

		/// <summary>
		/// Loads message provider types and creates instances through reflection.
		/// </summary>
		public ProviderReader()
			:
			base() {
			DaoBaseObject = MessageDAOFactory.GetDAOFactory().GetProviderReaderDAOSQL();
		}

		public void LoadEnabled(bool bEnabled) {
			((ProviderReaderDAOSQL) DaoBaseObject).LoadEnabled(bEnabled);
		}

		protected override int GetInstanceID(Dictionary<string, object> dicArguments) {
			// The argument dictionary must contain "msg_prov_id" boxed as an int, or the cast
			// throws.
			return (int)dicArguments["msg_prov_id"];
		}

	}
}
