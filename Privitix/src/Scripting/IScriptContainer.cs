using System;
using System.Collections.Generic;

namespace Privitix.Scripting
{
    /// <summary>
    /// An object that holds a script.
    /// </summary>
    public interface IScriptContainer
    {
        /// <summary>
        /// The script type paired with an int forms the editor context key.
        /// </summary>
        KeyValuePair<ScriptType, int> ScriptEditorContextKey
        {
            get;
        }

        string FriendlyName
        {
            get;
        }

        /// <summary>
        /// The script source, which is settable.
        /// </summary>
        string Script
        {
            get;
            set;
        }

        /// <summary>
        /// Type that the script output should have.
        /// </summary>
        Type OutputType
        {
            get;
        }
    }

    /// <summary>
    /// A script container bound to an application.
    /// </summary>
    public interface IAppScriptContainer : IScriptContainer
    {
        /// <summary>
        /// Application that owns the script.
        /// </summary>
        int ScriptAppID
        {
            get;
        }

        /// <summary>
        /// Test state stored as a string.
        /// </summary>
        string TestState
        {
            get;
            set;
        }
    }

    /// <summary>
    /// An application object that scripts can refer to.
    /// </summary>
    public interface IScriptAppReferable
    {
        /// <summary>
        /// An application object that scripts refer to by ID and name.
        /// </summary>
        int ID
        {
            get;
        }

        string Name
        {
            get;
        }

        /// <summary>
        /// Application that the object belongs to.
        /// </summary>
        int ApplicationID
        {
            get;
        }

        string FriendlyTypeName
        {
            get;
        }
    }
}
