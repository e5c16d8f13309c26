namespace WelmeRel.WebControls
{
    public partial class GoogleSettingsControl
    {
        protected global::System.Web.UI.WebControls.Panel ErrorMessagePanel;
    }
}
