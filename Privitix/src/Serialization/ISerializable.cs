namespace Privitix.Serialization
{
    /// <summary>
    /// A delegate called when a property is about to be serialised.
    /// </summary>
    /// <param name="value">The value that is about to be serialized.</param>
    /// <param name="name">The name that will be given the item</param>
    public delegate object SerializationHandler( object value, string name );
}
