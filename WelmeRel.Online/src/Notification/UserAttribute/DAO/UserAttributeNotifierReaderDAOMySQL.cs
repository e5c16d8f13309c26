/*
 * Adds no MySQL-specific behaviour; the logic lives in UserAttributeNotifierReaderDAOSQL.
 */
namespace WelmeRel.Online.Notification.UserAttribute.DAO
{
  public class UserAttributeNotifierReaderDAOMySQL : UserAttributeNotifierReaderDAOSQL
  {
    public UserAttributeNotifierReaderDAOMySQL() : base()
    {
    }
  }
}
