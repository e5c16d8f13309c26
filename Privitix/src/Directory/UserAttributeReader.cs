/*
 * Looks up a user's attributes. The constructor assigns the attribute reader DAO straight to
 * DaoBaseObject, and both queries pass the user ID to that DAO through the typed DAO property.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory
{
  public class UserAttributeReader : BOReaderBase
  {
    public UserAttributeReader()
    {
      DaoBaseObject = DirDAOFactory.GetDAOFactory().GetUserAttributeReaderDAO();
    }
    public IEnumerable<AttributeBase> GetAttributesByUser(int iUserID)
    {
     
      return DAO.GetAttributesByUser(iUserID);
    }

    public IEnumerable<Attribute<T>> GetAttributesByUser<T>(int iUserID)
    {

      return DAO.GetAttributesByUser<T>(iUserID);
    }

    /// <summary>
    /// The cast holds only while DaoBaseObject is still the reader DAO the constructor set. Any
    /// other object there makes this throw InvalidCastException.
    /// </summary>
    public new UserAttributeReaderDAOSQL DAO
    {
      get { return (UserAttributeReaderDAOSQL)DaoBaseObject; }
    }
  } 
}
