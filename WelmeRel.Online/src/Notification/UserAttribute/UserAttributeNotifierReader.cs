/*
 * A business-object wrapper around UserAttributeNotifierReaderDAOSQL. The constructor takes the
 * reader DAO from the factory, and both query methods forward their arguments to it unchanged.
 */
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Notification.UserAttribute.DAO;
using System.Collections.Generic;

namespace WelmeRel.Online.Notification.UserAttribute
{
  public class UserAttributeNotifierReader : BOReaderBase
  {
    public UserAttributeNotifierReaderDAOSQL DAO
    {
      get
      {
        return (UserAttributeNotifierReaderDAOSQL) base.DaoBaseObject;
      }
    }

    public UserAttributeNotifierReader()
    {
      // The DAO property casts this object to UserAttributeNotifierReaderDAOSQL, so the factory
      // must return that type or a subclass, or every query throws InvalidCastException.
      base.DaoBaseObject = (DAOReaderBase) ((GateDAOFactory) GateDAOFactory.GetDAOFactory()).GetUserAttributeNotifierReaderDAO();
    }

    public IEnumerable<UserAttributeColumn> GetColumnsByApplication(int iApplicationID)
    {
      return this.DAO.GetColumnsByApplication(iApplicationID);
    }

    public bool HasColumnHeader(string strColumnHeader, int iApplicationID)
    {
      return this.DAO.HasColumnHeader(strColumnHeader, iApplicationID);
    }
  }
}
