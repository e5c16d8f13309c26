/*
 * Renders a user control whose sliderButton element posts the page back when clicked, and turns
 * that postback into the Click event. Status and Value are kept in ViewState so they survive
 * postbacks, and read false and 0 until set. Render attaches the postback script before the base
 * class writes the markup.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace WelmeRel.WebControls.Controls
{
	public class SliderButton : System.Web.UI.UserControl, IPostBackEventHandler
	{
		protected HtmlGenericControl sliderButton;

		#region Public Properties
		public bool Status
		{				
			get 
			{
				object val = ViewState["Status"];
				return val != null && (bool)val;
			}
			set 
			{
				ViewState["Status"] = value;
			}
		}

		public int Value
		{				
			get 
			{
				object val = ViewState["Value"];
				return (val == null) ? 0 : (int)val;
			}
			set 
			{
				ViewState["Value"] = value;
			}
		}	
		#endregion

		#region Protected Methods
		protected void OnClick(EventArgs e)
		{
			if (Click != null)
				Click(this, e);
		}
		#endregion

		#region Public Methods
		public void RaisePostBackEvent(string eventArgument)
		{
			OnClick(new EventArgs());
		}

		protected override void Render(HtmlTextWriter output)
		{			
			// The postback reference targets this control, so ASP.NET routes the postback to
			// RaisePostBackEvent, which raises Click. The empty argument is ignored there.
			sliderButton.Attributes.Add("onclick", "javascript:" + Page.ClientScript.GetPostBackEventReference(this, String.Empty));				

			base.Render(output);
		}
		#endregion

		#region Public Events
		public event EventHandler Click;
		#endregion
	}
}
