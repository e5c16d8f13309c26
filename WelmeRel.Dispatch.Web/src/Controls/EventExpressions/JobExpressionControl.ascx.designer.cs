namespace WelmeRel.Dispatch.Web.Controls.EventExpressions
{
    
    
    public partial class JobExpressionControl
    {
        protected global::System.Web.UI.WebControls.Label lblTolerance;

        protected global::System.Web.UI.WebControls.TextBox tbTolerance;

        protected global::System.Web.UI.WebControls.Label lblToleranceUnit;
    }
}
