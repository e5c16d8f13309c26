/*
 * Names the archive_object table and its columns for SQL code; the id column is the table name
 * plus "_id", which gives archive_object_id.
 */
using System;

using Privitix.DAO;

namespace Privitix.Archiving.DAO
{
	public abstract class ArchiveObjectTable
	{
    protected ArchiveObjectTable() { }

    public static readonly String TableName = "archive_object";
    public static readonly String ID = TableName + "_id";
    public static readonly String Guid = "guid";
    public static readonly String ObjectType = "object_type";
    public static readonly String ObjectID = "object_id";
    public static readonly String Revision = "revision";	
	}
}
