/*
 * Obsolete; Compressed is 0 and Uncompressed is 1.
 */
using System;
using System.Web;

namespace Privitix.Web
{
    [Obsolete]
    public enum CompressMode
    {
        Compressed,
        Uncompressed
    }
}
