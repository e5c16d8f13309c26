/*
 * Exposes to scripts, as the top-level "click" object, the operation that triggered a click
 * script. The operation is fixed at construction, and toJSON returns null instead of serializing
 * the object.
 */
using Privitix.Geo;
using Jint.Native;
namespace WelmeRel.Online.Scripting
{    
    [TopEditorObject("click")]
    public class ClickExposable : Exposable
    {
        private string m_strOperation;

        public ClickExposable(string strOperation)
        {
            this.m_strOperation = strOperation;
        }

        [CustomEditorInputElement(EditorInputElement.Select)]
        [EditorDescription("Operation that triggers the execution of the script.")]
        public string operation
        {
            get { return this.m_strOperation; }
        }

        [HiddenFromEditor]
        public override string toJSON()
        {
            return null;
        }
    }
}
