/*
 * Reads the resolver rows stored for one required Guid. Each row becomes an IGuidResolver object,
 * created from the type name in its resolver_type column, with its asking and required Guids
 * filled in.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Privitix.DAO;

namespace Privitix.Archiving.DAO
{
    public class GuidResolverReaderDAO : DAOReaderBase
    {
    	private string _strSql = null;

        protected override string GetSqlCommand() { return _strSql; }

        public IEnumerable<IGuidResolver> GetResolversByGuid(Guid guid)
        {
            // The field is set before Execute because GetSqlCommand returns it.
            _strSql = "SELECT * FROM archiving_guid_resolver WHERE guid = '" + guid + "'";
            // Resolvers are yielded lazily, one per row, so the query runs only when the caller
            // starts enumerating.
            foreach (IDataReader dr in Execute())
            {
                IGuidResolver resolver = (IGuidResolver)BOBase.CreateObject(GetString(dr, "resolver_type"));
                resolver.AskerGuid = GetGuid(dr, "asker_guid");
                resolver.RequiredGuid = GetGuid(dr, "guid");
                yield return resolver;
            }
        }
    }
}
