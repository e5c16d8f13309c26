/*
 * Saves and removes property items for an instance ID. Each call goes to a writer data-access
 * object that the constructor takes from the directory DAO factory. No arguments are checked here:
 * null or empty values reach that object as given.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory
{
  /// <summary>
  /// Class for handling <see cref="PropertyItem">PropertyItems</see>.
  /// </summary>
  public class PropertyItemWriter : BOBase
  {
    public PropertyItemWriter()
    {
      SetDaoObject(DirDAOFactory.GetDAOFactory().GetPropertyItemWriterDAO());
    }

    /// <summary>
    /// Public, so callers can reach the data-access object directly; the cast runs again on every
    /// access.
    /// </summary>
    public PropertyItemWriterDAO DAO
    {
      get { return (PropertyItemWriterDAO)DaoBaseObject; }
    }

    public void SavePropertyItems(int iInstanceID, IEnumerable<PropertyItem> propertyItems)
    {
      DAO.SavePropertyItems(iInstanceID, propertyItems);
    }

    public void SavePropertyItem(int iInstanceID, PropertyItem propertyItem)
    {
      DAO.SavePropertyItem(iInstanceID, propertyItem);
    }

    public void RemovePropertyItem(int iInstanceID, PropertyItem propertyItem)
    {
      DAO.RemovePropertyItem(iInstanceID, propertyItem);
    }

    public void RemovePropertyItem(int iInstanceID, string strName, string strNamespace)
    {
      DAO.RemovePropertyItem(iInstanceID, strName, strNamespace);
    }
  }
}
