/*
 * Declares a cache that can be cleared or have one key removed.
 */
namespace Privitix.Nmea.Command {
	#region ICache
	
	public interface ICache {
		void Clear();
		void Remove(string strKey);
	}

	#endregion
}
