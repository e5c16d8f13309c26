/*
 * MySQL variant of the site settings object, with no behavior of its own.
 */
using System.Data.Common;

namespace Privitix.Directory.DAO
{
    public class SiteSettingsDAOMySQL : SiteSettingsDAOSQL
    {
        public SiteSettingsDAOMySQL()
            : base()
        { }
    }
}
