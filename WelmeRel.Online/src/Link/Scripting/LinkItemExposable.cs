/*
 * Wraps a linkable item for scripts, exposing its string ID and friendly name read-only and
 * handing the wrapped item back to internal code.
 */
using WelmeRel.Online.Scripting;
using Privitix.Link;
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Link.Scripting
{
    [EditorDescription(@"Instance Properties:
linkId: string used to identify the link item")]
    public class LinkItemExposable : Exposable
    {
        private ILinkable m_linkable;
        private GateMessage m_message;

        public LinkItemExposable(ILinkable item, GateMessage gm)
        {
            m_linkable = item;
            m_message = gm;
        }

        [CustomEditorInputElement(EditorInputElement.None)]
        public string id
        {
            get { return m_linkable.StringID; }
        }

        [CustomEditorInputElement(EditorInputElement.None)]
        public string name
        {
            get { return m_linkable.FriendlyName; }
        }

		/// <summary>
		/// Returns the same object that was passed to the constructor.
		/// </summary>
		internal ILinkable WrappedItem
		{
			get
			{
				return m_linkable;
			}
		}
    }
}
