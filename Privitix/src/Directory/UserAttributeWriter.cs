/*
 * Edits stored attributes through the attribute writer DAO: callers load a target by ID or name,
 * add or remove attributes, then persist. User.Update follows this order, calling LoadByID,
 * RemoveAll and then Update to clear the attributes of a removed user.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory
{
  public class UserAttributeWriter : BOBase
  {
    public UserAttributeWriter()
    {
      SetDaoObject(DirDAOFactory.GetDAOFactory().GetUserAttributeWriterDAO());
    }

    public void Add<T>(Attribute<T> attribute)
    {
      DAO.Add<T>(attribute);
    }

    public void Add(AttributeBase attribute)
    {
      // Turns an untyped attribute into its generic form by checking its Type. Only Int32, double,
      // String and bool are handled, and any other type is skipped without an error.
      if (attribute.Type.Equals(typeof(Int32))) { Add((Attribute<Int32>)attribute); }
      else if (attribute.Type.Equals(typeof(double))) { Add((Attribute<double>)attribute); }
      else if (attribute.Type.Equals(typeof(String))) { Add((Attribute<String>)attribute); }
      else if (attribute.Type.Equals(typeof(bool))) { Add((Attribute<bool>)attribute); }
    }


    public void Remove(string strAttributeName)
    {
      DAO.Remove(strAttributeName);
    }

    public void RemoveAll()
    {
      DAO.RemoveAll();
    }

    public void LoadByID(int iID)
    {
      DAO.LoadByID(iID);
    }
    public void LoadByIDAndName(int iID, string strName)
    {
      DAO.LoadByIDAndName(iID, strName);
    }
    public void LoadByName(string strName)
    {
      DAO.LoadByName(strName);
    }


    protected UserAttributeWriterDAOSQL DAO
    {
      get { return (UserAttributeWriterDAOSQL)DaoBaseObject; }
    }

  }
}
