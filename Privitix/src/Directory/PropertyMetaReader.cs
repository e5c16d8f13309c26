/*
 * Reads property metadata by namespace, or by name and namespace. Each call goes to a reader
 * data-access object that the constructor sets from the directory DAO factory.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory
{
  /// <summary>
  /// Class for handling <see cref="PropertyMeta">PropertyMetas</see>.
  /// </summary>
  public class PropertyMetaReader : BOReaderBase
  {
    public PropertyMetaReader()
    {
      DaoBaseObject = DirDAOFactory.GetDAOFactory().GetPropertyMetaReaderDAO();
    }

    public List<PropertyMeta> GetPropertyMetas(string strNamespace)
    {
      return DAO.GetPropertyMetas(strNamespace);
    }

    public PropertyMeta GetPropertyMeta(string strName, string strNamespace)
    {
      return DAO.GetPropertyMeta(strName, strNamespace);
    }

    /// <summary>
    /// Cast on every access; it throws InvalidCastException if DaoBaseObject holds another type.
    /// </summary>
    protected PropertyMetaReaderDAO DAO
    {
      get { return (PropertyMetaReaderDAO)DaoBaseObject; }
    }
  }
}
