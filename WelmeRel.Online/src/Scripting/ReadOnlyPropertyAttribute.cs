using System;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Marks a property whose value the script editor shows but does not let the user set for a
    /// test run (it is produced by the script itself, e.g. the result of a request). Read by
    /// ExposedItemInfo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ReadOnlyPropertyAttribute : Attribute
    {
        public ReadOnlyPropertyAttribute()
        {
        }
    }
}
