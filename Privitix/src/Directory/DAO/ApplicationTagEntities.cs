/*
 * Holds the table name and child-ID column name for tagged applications.
 */
namespace Privitix.Directory.DAO
{
    static class ApplicationTagEntities
    {
        internal const string TABLE_NAME = "tag_applications";
        
        internal const string TABLE_COLUMN_CHILD_ID = "tagged_application_id";
    }
}
