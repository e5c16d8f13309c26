using System.Data.SqlClient;
using Privitix.DAO;

namespace Privitix.Directory.Security
{
    /// <summary>
    /// Listener to enabled/disable events.
    /// </summary>
    public interface IEnabledChangedListener
    {
        /// <summary>
        /// Enabled role.
        /// </summary>
        /// <param name="rtw">RoleTagWriter.</param>
        void OnEnable(RoleTagWriter rtw);

        /// <summary>
        /// Disable role.
        /// </summary>
        /// <param name="rtw">RoleTagWriter.</param>
        void OnDisable(RoleTagWriter rtw);
    }
}
