/*
 * Adds or deletes a row in archiving_guid_resolver, keyed by the required Guid, the asker Guid and
 * the resolver's full type name; GuidResolverReaderDAO later passes that same type name to
 * BOBase.CreateObject.
 */
using System.Data.Common;
using Privitix.DAO;

namespace Privitix.Archiving.DAO
{
    public class GuidResolverWriterDAO : DAOBase
    {
        public GuidResolverWriterDAO() : base("archiving_guid_resolver") { }

        public void Add(IGuidResolver resolver)
        {
            // An existing row with the same three keys is looked up first, so adding the same
            // resolver twice does not set the columns again.
            Fill("SELECT * FROM archiving_guid_resolver WHERE guid = '" + resolver.RequiredGuid + "' AND asker_guid = '" + resolver.AskerGuid + "' AND resolver_type = '" + resolver.GetType().FullName + "'");
            // Columns are set only for a new row; when a match exists, Update runs on the loaded
            // row unchanged.
            if(IsBaseEmpty)
            {
                SetGuid("guid", resolver.RequiredGuid);
                SetGuid("asker_guid", resolver.AskerGuid);
                SetString("resolver_type", resolver.GetType().FullName);
            }
            Update();
        }

        public void Remove(IGuidResolver resolver)
        {
            // Deletes by the same three keys that Add matches on.
            ExecuteNonQuery("DELETE FROM archiving_guid_resolver WHERE guid = '" + resolver.RequiredGuid + "' AND asker_guid = '" + resolver.AskerGuid + "' AND resolver_type = '" + resolver.GetType().FullName + "'");
        }
    }
}
