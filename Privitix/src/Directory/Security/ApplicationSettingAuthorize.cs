using Privitix.Directory;
using Privitix.DAO;

namespace Privitix.Directory.Security
{
	/// <summary>
	/// Use this class to authorize access to application settings.
	/// 
	/// <para>Setting requests will be targeted against the given application.</para>
	/// </summary>
	public class ApplicationSettingAuthorize : SettingAuthorize
    {
		public ApplicationSettingAuthorize(int iApplicationID, bool bRequireWrite)
			: base(-1, iApplicationID, bRequireWrite)
		{
		}

    }
}
