/*
 * Declares the MSSQL writer for application definitions, adding nothing to the shared SQL writer.
 */
namespace WelmeRel.Online.Directory.DAO
{
    public class ApplicationDefinitionWriterDAOMSSQL : ApplicationDefinitionWriterDAOSQL
    {
    }
}
