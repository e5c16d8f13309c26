/*
 * Holds one settable editor flag, described by its attribute, with no logic of its own.
 */
using WelmeRel.Online.Scripting;

namespace WelmeRel.WebServiceScript
{
    public class WebServiceScriptEditorOptions
    {
        [EditorDescription("Use current session for loginXXX() function when using the editor.")]
        public bool useCurrentSession { get; set;}
    }
}
