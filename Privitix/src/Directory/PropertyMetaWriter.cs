/*
 * Saves and removes property metadata by passing each call straight to a writer data-access object
 * that the constructor takes from the directory DAO factory.
 */
using Privitix.DAO;
using Privitix.Directory.DAO;
using System.Collections.Generic;

namespace Privitix.Directory
{
  /// <summary>
  /// Class for handling <see cref="PropertyMeta">PropertyMetas</see>.
  /// </summary>
  public class PropertyMetaWriter : BOBase
  {
    public PropertyMetaWriter()
    {
      SetDaoObject(DirDAOFactory.GetDAOFactory().GetPropertyMetaWriterDAO());
    }

    public PropertyMetaWriterDAO DAO
    {
      get { return (PropertyMetaWriterDAO)DaoBaseObject; }
    }

    /// <summary>
    /// Takes only a list, so a single save must be wrapped, as PropertyManager.SavePropertyMeta
    /// does with a one-element list.
    /// </summary>
    public void SavePropertyMetas(List<PropertyMeta> lstPropertyMetas)
    {
      DAO.SavePropertyMetas(lstPropertyMetas);
    }

    public void RemovePropertyMeta(PropertyMeta propMeta)
    {
      DAO.RemovePropertyMeta(propMeta);
    }

    /// <summary>
    /// This overload removes a meta when only its name and namespace are known.
    /// </summary>
    public void RemovePropertyMeta(string strName, string strNamespace)
    {
      DAO.RemovePropertyMeta(strName, strNamespace);
    }
  }
}
