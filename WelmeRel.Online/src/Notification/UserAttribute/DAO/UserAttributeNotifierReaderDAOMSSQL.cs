/*
 * Adds no MSSQL-specific behaviour; the logic lives in UserAttributeNotifierReaderDAOSQL.
 */
namespace WelmeRel.Online.Notification.UserAttribute.DAO
{
  public class UserAttributeNotifierReaderDAOMSSQL : UserAttributeNotifierReaderDAOSQL
  {
    public UserAttributeNotifierReaderDAOMSSQL() : base()
    {
    }
  }
}
