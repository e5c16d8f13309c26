/*
 * An ArgumentException subtype for geo errors, created through its single internal, message-only
 * constructor.
 */
using System;

namespace Privitix.Geo
{
    public class GeoArgumentException : ArgumentException
    {
        #region Construction
        internal GeoArgumentException( string message ) : base( message ) {}
        #endregion
    }
}
