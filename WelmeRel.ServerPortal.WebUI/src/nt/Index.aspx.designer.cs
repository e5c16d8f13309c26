namespace WelmeRel.ServerPortal.WebUI.nt
{
    public partial class Index
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Panel PanelStatus;

        protected global::System.Web.UI.WebControls.Label LabelStatus;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.Button ButtonOK;
    }
}
