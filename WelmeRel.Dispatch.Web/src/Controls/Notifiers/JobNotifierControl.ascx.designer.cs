namespace WelmeRel.Dispatch.Web.Controls.Notifiers
{
    
    
    public partial class JobNotifierControl
    {
        protected global::System.Web.UI.WebControls.Label lblNotifierTypeName;
        
        protected global::System.Web.UI.WebControls.Label lblVariable;
        
        protected global::System.Web.UI.WebControls.DropDownList ddlVariable;
        
        protected global::System.Web.UI.WebControls.Label lblAcceptValue;
        
        protected global::System.Web.UI.WebControls.TextBox tbAcceptValue;
        
        protected global::System.Web.UI.WebControls.Label lblStartValue;
        
        protected global::System.Web.UI.WebControls.TextBox tbStartValue;
        
        protected global::System.Web.UI.WebControls.Label lblFinishValue;
        
        protected global::System.Web.UI.WebControls.TextBox tbFinishValue;
    }
}
