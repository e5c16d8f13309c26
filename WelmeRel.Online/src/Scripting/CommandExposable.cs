/*
 * Wraps an outgoing command as the script's top-level "command" object and exposes only its name.
 */
using Jint.Native;
using Privitix.Geo;

namespace WelmeRel.Online.Scripting
{    
    /// <summary>
    /// Command data.
    /// </summary>
    [TopEditorObject("command")]
    [EditorDescription("Command data.")]
    public class CommandExposable : Exposable
    {
        private Command.Outgoing.OutgoingCmd m_cmd;
        private IGlobal m_global;

        public CommandExposable(Command.Outgoing.OutgoingCmd cmd, IGlobal global)
        {            
            m_global = global;

            m_cmd = cmd;
        }
        
        /// <summary>
        /// Command name.
        /// </summary>
        [CustomEditorInputElement(EditorInputElement.Input)]
        [EditorDescription("Command name.")]
        public string name
        {
            // Reads the name through the stored command reference on each access rather than
            // copying it at construction.
            get { return m_cmd.Name; }
        }
    }
}
