/*
 * Serves as one entry point for reading, saving and removing property items and property metadata.
 * Each method builds a fresh item or meta reader or writer, makes one call on it and drops it, so
 * the manager keeps no fields and calls share no state. The container methods take the instance ID
 * and the properties from each IPropertyContainer and hand them to the item writer or reader.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Directory
{
  /// <summary>
  /// This class is used to handle properties. A property represents a Key to a value on a
  /// certain IPropertyContainer Instance. To handle this relationship, you
  /// have to have the IPropertyContainer instance ID and the namespace together
  /// with the key at hand.
  /// </summary>
  public class PropertyManager
  {
    public PropertyManager()
    {
    }

    /// <summary>
    /// A new writer is made for each call, and its constructor asks the DAO factory for a
    /// data-access object each time.
    /// </summary>
    public void SavePropertyItems(int iInstanceID, IEnumerable<PropertyItem> propertyItems)
    {
      PropertyItemWriter itemWriter = new PropertyItemWriter();
      itemWriter.SavePropertyItems(iInstanceID, propertyItems);
    }

    public void SavePropertyItem(int iInstanceID, PropertyItem propertyItem)
    {
      PropertyItemWriter itemWriter = new PropertyItemWriter();
      itemWriter.SavePropertyItem(iInstanceID, propertyItem);
    }

    public Dictionary<string, PropertyItem> GetPropertyItemsDictionary(string strNamespace, int iInstanceID)
    {
      PropertyItemReader itemReader = new PropertyItemReader();
      return itemReader.GetPropertyItemsDictionary(strNamespace, iInstanceID);
    }

    public PropertyItem GetPropertyItem(string strName, string strNamespace, int iInstanceID)
    {
      PropertyItemReader itemReader = new PropertyItemReader();
      return itemReader.GetPropertyItem(strName, strNamespace, iInstanceID);
    }

    /// <summary>
    /// A null sequence throws ArgumentException, not ArgumentNullException; the elements themselves
    /// are not checked.
    /// </summary>
    public void SavePropertyContainers(IEnumerable<IPropertyContainer> propertyContainers)
    {
      if (propertyContainers == null)
        throw new ArgumentException("Parameter propertyContainers can not be null");

      // One writer is reused for the whole loop, and each container costs one SavePropertyItems
      // call with its own instance ID; for example, three containers make three calls.
      PropertyItemWriter itemWriter = new PropertyItemWriter();
      foreach (IPropertyContainer propMgr in propertyContainers)
      {
        itemWriter.SavePropertyItems(propMgr.GetInstanceID(), propMgr.GetProperties());
      }
    }

    public void SavePropertyContainer(IPropertyContainer propertyContainer)
    {
      if (propertyContainer == null)
        throw new ArgumentException("Parameter propertyContainer can not be null.");

      PropertyItemWriter itemWriter = new PropertyItemWriter();
      itemWriter.SavePropertyItems(propertyContainer.GetInstanceID(), propertyContainer.GetProperties());
    }

    /// <summary>
    /// Only this single-container overload checks for null before reading.
    /// </summary>
    public void FillPropertyContainer(IPropertyContainer propertyContainer)
    {
      if (propertyContainer == null)
        throw new ArgumentException("Parameter propertyContainer can not be null.");


      PropertyItemReader itemReader = new PropertyItemReader();
      // The container is wrapped in a one-element list, so it takes the same batch
      // FillPropertyContainers path as the list overload.
      itemReader.FillPropertyContainers(new List<IPropertyContainer>(new IPropertyContainer[] { propertyContainer }));
    }

    /// <summary>
    /// There is no null check here: the list goes to the reader as given.
    /// </summary>
    public void FillPropertyContainers(List<IPropertyContainer> lstPropertyContainers)
    {
      PropertyItemReader itemReader = new PropertyItemReader();
      itemReader.FillPropertyContainers(lstPropertyContainers);
    }

    public void RemovePropertyItem(int iInstanceID, PropertyItem propItem)
    {
      PropertyItemWriter itemWriter = new PropertyItemWriter();
      itemWriter.RemovePropertyItem(iInstanceID, propItem);
    }

    /// <summary>
    /// Removes an item by its name and namespace rather than by a PropertyItem, for when only the
    /// key is at hand.
    /// </summary>
    public void RemovePropertyItem(int iInstanceID, string strName, string strNamespace)
    {
      PropertyItemWriter itemWriter = new PropertyItemWriter();
      itemWriter.RemovePropertyItem(iInstanceID, strName, strNamespace);
    }

    public List<PropertyMeta> GetPropertyMetas(string strNamespace)
    {
      PropertyMetaReader metaReader = new PropertyMetaReader();
      return metaReader.GetPropertyMetas(strNamespace);
    }

    public PropertyMeta GetPropertyMeta(string strName, string strNamespace)
    {
      PropertyMetaReader metaReader = new PropertyMetaReader();
      return metaReader.GetPropertyMeta(strName, strNamespace);
    }

    /// <summary>
    /// The meta is wrapped in a one-element list, so saving one meta uses the same
    /// SavePropertyMetas call as the batch overload.
    /// </summary>
    public void SavePropertyMeta(PropertyMeta propMeta)
    {
      PropertyMetaWriter metaWriter = new PropertyMetaWriter();
      metaWriter.SavePropertyMetas(new List<PropertyMeta>(new PropertyMeta[] { propMeta }));
    }

    public void SavePropertyMetas(List<PropertyMeta> lstPropertyMetas)
    {
      PropertyMetaWriter metaWriter = new PropertyMetaWriter();
      metaWriter.SavePropertyMetas(lstPropertyMetas);
    }

    public void RemovePropertyMeta(PropertyMeta propMeta)
    {
      PropertyMetaWriter metaWriter = new PropertyMetaWriter();
      metaWriter.RemovePropertyMeta(propMeta);
    }

    /// <summary>
    /// Removes a meta by its key alone, without building a PropertyMeta first.
    /// </summary>
    public void RemovePropertyMeta(string strName, string strNamespace)
    {
      PropertyMetaWriter metaWriter = new PropertyMetaWriter();
      metaWriter.RemovePropertyMeta(strName, strNamespace);
    }
  }
}
