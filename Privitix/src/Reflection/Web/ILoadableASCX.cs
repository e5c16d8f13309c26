using System;

namespace Privitix.Reflection.Web
{
	/// <summary>
	/// This interface is used to identify a Web owner. A web user
	/// of this interface should have a web page that is exactly the name "default.aspx".
	/// This class is the base class for that exactly subclass.
	/// 
	/// The subclass would be what the owner will be using to request a certain dll with a certain web
	/// page. 
	/// </summary>
    public interface ILoadableASCX : ILoadable 
	{
        /// <summary>
        /// Virtual Indentification of where the ascx file can be found
        /// </summary>
        String VirtualASCXFilePath
        {
            // Virtual path to the ASCX file.
            get;
        }
	}

	
}
