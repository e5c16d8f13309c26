/*
 * Adds no MySQL-specific behaviour; the logic lives in UserAttributeNotifierDAOSQL.
 */
namespace WelmeRel.Online.Notification.UserAttribute.DAO
{
  public class UserAttributeNotifierDAOMySQL : UserAttributeNotifierDAOSQL
  {
    public UserAttributeNotifierDAOMySQL() : base()
    {
    }
  }
}
