/*
 * Reads stored property items through a data-access object that the constructor takes from the
 * directory DAO factory. Each public method passes its arguments on unchanged and returns what
 * that object returns, so the reader holds no state of its own.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory
{
  /// <summary>
  /// Class for handling <see cref="PropertyItem">PropertyItems</see>.
  /// </summary>
  public class PropertyItemReader : BOReaderBase
  {
    public PropertyItemReader()
    {
      DaoBaseObject = DirDAOFactory.GetDAOFactory().GetPropertyItemReaderDAO();
    }

    public PropertyItem GetPropertyItem(string strName, string strNamespace, int iInstanceID)
    {
      return DAO.GetPropertyItem(strName, strNamespace, iInstanceID);
    }

    /// <summary>
    /// Returns all properties defined in the given namespace.
    /// </summary>
    public Dictionary<string, PropertyItem> GetPropertyItemsDictionary(string strNamespace, int iInstanceID)
    {
      return DAO.GetPropertyItemsDictionary(strNamespace, iInstanceID);
    }

    public void FillPropertyContainers(List<IPropertyContainer> lstPropertyContainer)
    {
      DAO.FillPropertyContainers(lstPropertyContainer);
    }

    /// <summary>
    /// The cast runs on every access, so each reader method relies on the constructor having stored
    /// a PropertyItemReaderDAO; any other stored type throws InvalidCastException.
    /// </summary>
    protected PropertyItemReaderDAO DAO
    {
      get { return (PropertyItemReaderDAO)DaoBaseObject; }
    }
  }
}
