/*
 * Exposes a timer interval, only stored here, and shows or hides the close button through that
 * button's own `Visible` flag.
 */
using Privitix.Web.UI;
using System.Web.UI.HtmlControls;

namespace WelmeRel.Terminal.Web
{
	public class Terminal : UserControlBase
	{
        protected HtmlInputButton btnClose;

		private int m_iTimerInterval;
		public int TimerInterval
		{
			get { return m_iTimerInterval; }
			set { m_iTimerInterval = value; }
		}

        public bool ShowCloseButton
        {
            get { return btnClose.Visible; }
            set { btnClose.Visible = value; }
        }
	}
}
