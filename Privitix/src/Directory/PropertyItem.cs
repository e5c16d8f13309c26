using Privitix.Serialization;

namespace Privitix.Directory
{
  /// <summary>
  /// Represents an present property on an IPropertyContainer instance.
  /// Can be used to know the value as well as where it resides.
  /// </summary>
  [Serialize("propertyItem")]
  public class PropertyItem
  {
    /// <summary>
    /// Both fields stay null when built with the parameterless constructor, for example before
    /// deserialization.
    /// </summary>
    private object m_oValue = null;
    private PropertyMeta m_propMeta = null;

    public PropertyItem()
    {
    }

    public PropertyItem(object oValue)
    {
      m_oValue = oValue;
    }

    /// <summary>
    /// propMeta names the property and namespace this value belongs to.
    /// </summary>
    public PropertyItem(object oValue, PropertyMeta propMeta)
    {
      m_oValue = oValue;
      m_propMeta = propMeta;
    }

    /// <summary>
    /// The value of this property.
    /// </summary> 
    [Serialize(Name="value")]
    public object Value
    {
      get { return m_oValue; }
      // Private setters let the serializer fill values while callers see the item as read-only.
      private set { m_oValue = value; }
    }

    /// <summary>
    /// The meta data of this property.
    /// </summary>
    [Serialize(Name = "propertyMeta")]
    public PropertyMeta PropertyMeta
    {
      get { return m_propMeta; }
      private set { m_propMeta = value; }
    }
  }
}
