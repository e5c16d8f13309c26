/*
 * A view writer variant that adds nothing to the shared SQL writer.
 */
namespace WelmeRel.Online.Directory.DAO
{
    public class ViewWriterDAOMySQL : ViewWriterDAOSQL
    {
    }
}
