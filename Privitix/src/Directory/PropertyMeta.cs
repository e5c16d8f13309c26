/*
 * Describes a property by name, namespace, default value and type, and is serialized under the
 * names in its Serialize attributes. Both value constructors need a non-empty name and namespace.
 * The three-argument one takes the type from the default value, so it needs a non-null default.
 * The four-argument one takes the type explicitly and then allows a null default. Equality and
 * hashing use all four values.
 */
using System;
using Privitix.Serialization;

namespace Privitix.Directory
{
  /// <summary>
  /// Meta data about a property.
  /// </summary>
  [Serialize("propertyMeta")]
  public class PropertyMeta
  {
    private string m_strName = null;
    private string m_strNamespace = null;
    private object m_oDefaultValue = null;
    private Type m_Type = null;

    /// <summary>
    /// Leaves every field null; values can then only be set through the private setters.
    /// </summary>
    public PropertyMeta()
    {
    }

    public PropertyMeta(string strName, string strNamespace, object oDefaultValue)
    {
      if (string.IsNullOrEmpty(strName))
        throw new ArgumentException("PropertyMeta name argument cannot be null or empty");
      if (string.IsNullOrEmpty(strNamespace))
        throw new ArgumentException("PropertyMeta namespace argument cannot be null or empty");
      if (oDefaultValue == null)
        throw new ArgumentException("PropertyMeta default value can not be null when not providing a type.");

      m_strName = strName;
      m_strNamespace = strNamespace;
      m_oDefaultValue = oDefaultValue;
      // GetType gives the runtime type, so a default of 5 records typeof(int).
      m_Type = oDefaultValue.GetType();
    }

    public PropertyMeta(string strName, string strNamespace, object oDefaultValue, Type type)
    {
      if (string.IsNullOrEmpty(strName))
        throw new ArgumentException("PropertyMeta name argument cannot be null or empty");
      if (string.IsNullOrEmpty(strNamespace))
        throw new ArgumentException("PropertyMeta namespace argument cannot be null or empty");
      if (type == null)
        throw new ArgumentException("PropertyMeta type argument cannot be null");
      // The check is exact type identity, not assignability: a default of "x" with type object
      // throws, because "x".GetType() is String.
      if (oDefaultValue != null && oDefaultValue.GetType() != type)
        throw new ArgumentException("PropertyMeta type argument cannot differ from default value type.");

      m_strName = strName;
      m_strNamespace = strNamespace;
      m_oDefaultValue = oDefaultValue;
      m_Type = type;
    }

    [Serialize(Name = "name")]
    public string Name
    {
      get { return m_strName; }
      private set { m_strName = value; }
    }

    [Serialize(Name = "namespace")]
    public string Namespace
    {
      get { return m_strNamespace; }
      private set { m_strNamespace = value; }
    }

    [Serialize(Name = "defaultValue")]
    public object DefaultValue
    {
      get { return m_oDefaultValue; }
      private set { m_oDefaultValue = value; }
    }

    [Serialize(Name = "propertyType")]
    public Type PropertyType
    {
      get { return m_Type; }
      private set { m_Type = value; }
    }

    /// <summary>
    /// Equality compares name, namespace, default value and property type.
    /// </summary>
    public override bool Equals(object obj)
    {
      PropertyMeta other = obj as PropertyMeta;
      return (other != null) && string.Equals(Name, other.Name) && string.Equals(Namespace, other.Namespace)
        && object.Equals(DefaultValue, other.DefaultValue) && (PropertyType == other.PropertyType);
    }

    public override int GetHashCode()
    {
      // Null members hash as an empty string or typeof(object), so hashing never throws on a
      // parameterless instance. Because the XOR covers the same four values that Equals compares,
      // equal metas get equal hashes.
      return ((Name == null) ? string.Empty : Name).GetHashCode()
        ^ ((Namespace == null) ? string.Empty : Namespace).GetHashCode()
        ^ ((DefaultValue == null) ? string.Empty : DefaultValue).GetHashCode()
        ^ ((PropertyType == null) ? typeof(object) : PropertyType).GetHashCode();
    }
  }
}
