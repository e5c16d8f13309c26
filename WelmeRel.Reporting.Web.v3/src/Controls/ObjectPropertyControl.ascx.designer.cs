namespace WelmeRel.Reporting.Web.v3.Controls
{
    public partial class ObjectPropertyControl
    {
        protected global::System.Web.UI.WebControls.Label Label;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListValues;
        protected global::System.Web.UI.WebControls.TextBox TextBoxValue;
    }
}
