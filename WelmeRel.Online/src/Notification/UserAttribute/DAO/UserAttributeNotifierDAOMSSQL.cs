/*
 * Adds no MSSQL-specific behaviour; the logic lives in UserAttributeNotifierDAOSQL.
 */
namespace WelmeRel.Online.Notification.UserAttribute.DAO
{
  public class UserAttributeNotifierDAOMSSQL : UserAttributeNotifierDAOSQL
  {
    public UserAttributeNotifierDAOMSSQL() : base()
    {
    }
  }
}
