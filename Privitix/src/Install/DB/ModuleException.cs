/*
 * Exception types for module installation. All derive from ModuleException, and so from
 * InstallException, so a caller can catch one kind or the whole family. Module throws
 * MissingDependentModuleException for an unmet dependency and ModuleExecutionException wrapping a
 * script failure. It throws ModuleNotFoundException for a missing file or a wrong extension, and
 * ModuleParseErrorException for a malformed Install or Dependency element.
 */
using System;

namespace Privitix.Install.DB
{
    public class ModuleException : InstallException
    {
        public ModuleException( string strMessage ) : base( strMessage ) { }
        public ModuleException( string strMessage, Exception ex ) : base ( strMessage, ex ) { }
    }

    public class MissingDependentModuleException : ModuleException
    {
        public MissingDependentModuleException( string strMessage ) : base( strMessage ) { }
        public MissingDependentModuleException( string strMessage, Exception ex ) : base ( strMessage, ex ) { }
    }

    public class ModuleExecutionException : ModuleException
    {
        public ModuleExecutionException( string strMessage ) : base( strMessage ) { }
        public ModuleExecutionException( string strMessage, Exception ex ) : base ( strMessage, ex ) { }
    }

    public class ModuleNotFoundException : ModuleException
    {
        public ModuleNotFoundException( string strMessage ) : base( strMessage ) { }
        public ModuleNotFoundException( string strMessage, Exception ex ) : base ( strMessage, ex ) { }
    }

    public class ModuleParseErrorException : ModuleException
    {
        public ModuleParseErrorException( string strMessage ) : base( strMessage ) { }
        public ModuleParseErrorException( string strMessage, Exception ex ) : base ( strMessage, ex ) { }
    }
}
