/*
 * Base exception for install errors; it carries a message and, optionally, the exception that
 * caused it.
 */
using System;

namespace Privitix.Install.DB
{
    public class InstallException : Exception
    {
        public InstallException( string strMessage ) : base( strMessage ) { }
        public InstallException( string strMessage, Exception ex ) : base ( strMessage, ex ) { }
    }
}
