/*
 * A view reader variant that adds nothing to the shared SQL reader.
 */
namespace WelmeRel.Online.Directory.DAO
{
    public class ViewReaderDAOMSSQL : ViewReaderDAOSQL
    {
    }
}
