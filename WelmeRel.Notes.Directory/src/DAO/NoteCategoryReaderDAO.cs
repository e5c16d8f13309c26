/*
 * Declares two empty subclasses of NoteCategoryReaderDAO, one named for MySQL and one for MSSQL,
 * neither adding any members.
 */
using Privitix.DAO;

namespace WelmeRel.Notes.Directory.DAO
{
    class NoteCategoryReaderMySQLDAO : NoteCategoryReaderDAO
    {
    }

    class NoteCategoryReaderMSSQLDAO : NoteCategoryReaderDAO
    {
    }
}
