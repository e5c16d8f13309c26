/*
 * Stores and deletes Guid resolvers through writer DAOs. For a given Guid it runs every pending
 * resolver and deletes each one whose Resolve returns true, so the others stay for a later try.
 */
using System;

using Privitix.Archiving.DAO;

namespace Privitix.Archiving
{
	public class GuidResolverManager
	{
		public void Add(IGuidResolver resolver)
		{
			GuidResolverWriterDAO writer = new GuidResolverWriterDAO();
			writer.Add(resolver);
		}

		public void Remove(IGuidResolver resolver)
		{
			GuidResolverWriterDAO writer = new GuidResolverWriterDAO();
			writer.Remove(resolver);
		}

		public void ResolveGuid(Guid guid)
		{
			foreach (IGuidResolver resolver in new GuidResolverReaderDAO().GetResolversByGuid(guid))
			{
				if( resolver.Resolve() )
					Remove(resolver);
			}
		}
	}
}
