namespace WelmeRel.BuddyTracker.WebUI
{
    public partial class BlankPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
