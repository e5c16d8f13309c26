/*
 * Supplies the SQL query that reads application definitions by joining each loadable type row with
 * its application_def row on type_id; the MSSQL and MySQL subclasses add nothing and reuse that
 * query.
 */
using Privitix.Collections;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Directory.DAO
{
    public abstract class ApplicationDefinitionReaderDAOSQL : TypeInstanceReaderDAOSQL
    {
        protected override string GetSqlCommand()
        {
            // An inner join, so loadable types without an application_def row are left out of the
            // result.
            return "SELECT * FROM loadable_type lt JOIN application_def ad ON ad.type_id = lt.type_id";
        }
    }

    public class ApplicationDefinitionReaderDAOMSSQL : ApplicationDefinitionReaderDAOSQL
    {
    }

    public class ApplicationDefinitionReaderDAOMySQL : ApplicationDefinitionReaderDAOSQL
    {
    }
}
