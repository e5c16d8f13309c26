using System;


namespace Privitix.Reflection
{
    /// <summary>
    /// ExteningClass.
    /// </summary>
    public delegate void ExtenderHandler();

    /// <summary>
    /// Creata a delegate conforming to this standard signature in
    /// your own assembly, in order to allow extensions to provide
    /// some functionality to be encapsulated.
    /// </summary>
    public delegate void ExtenderHandler<T>( T arg );

    /// <summary>
    /// Delegate for a returning func extension
    /// </summary>
    public delegate RT ExtenderHandler<RT,AT>( AT arg ); 
}
