/*
 * Exceptions for package-level install errors, derived from InstallException;
 * PackageNotFoundException is the more specific kind, and both accept an optional inner exception.
 */
using System;

namespace Privitix.Install.DB
{
    public class PackageException : InstallException
    {
        public PackageException( string strMessage ) : base( strMessage ) { }
        public PackageException( string strMessage, Exception ex ) : base ( strMessage, ex ) { }
    }

    public class PackageNotFoundException : PackageException
    {
        public PackageNotFoundException( string strMessage ) : base( strMessage ) { }
        public PackageNotFoundException( string strMessage, Exception ex ) : base ( strMessage, ex ) { }
    }
}
