/*
 * Holds one archive record: its database id, the archived object's type and id, a Guid and a
 * revision number.
 */
using System;

using Privitix.Serialization;

namespace Privitix.Archiving
{
	[Serialize(Namespace="Archive")]
	public class ArchiveObject
	{
		public int ID
		{
			get;
			set;
		}

		[Serialize(Namespace = "Archive")]
		public String ObjectType
		{
			get;
			set;
		}

		public int ObjectID
		{
			get;
			set;
		}

		[Serialize(Namespace = "Archive")]
		public Guid Guid
		{
			get;
			set;
		}

		[Serialize(Namespace = "Archive")]
		public int Revision
		{
			get;
			set;
		}

		public override string ToString()
		{
			// The timestamp is the current UTC time, so calls made in different seconds return
			// different strings for the same record.
			return Guid.ToString() + "_" + Revision + "_" + DateTime.UtcNow.ToString("yyyyMMddHHmmss");
		}
	}
}
