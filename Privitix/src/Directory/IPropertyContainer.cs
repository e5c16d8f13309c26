/*
 * Contract for an object that accepts and returns property items and reports its instance ID and
 * namespace.
 */
using System.Collections.Generic;

namespace Privitix.Directory
{
    public interface IPropertyContainer
    {
        void AddProperties(IEnumerable<PropertyItem> propertyItems);
        IEnumerable<PropertyItem> GetProperties();

        int GetInstanceID();
        string GetNamespace();
    }
}
