namespace WelmeRel.WebControls.Notifiers
{
    public partial class ChannelNotifierControl
    {
        protected global::System.Web.UI.WebControls.Label LabelNotifierType;
        protected global::System.Web.UI.WebControls.DropDownList RadioButtonListDisplayOptions;
        protected global::System.Web.UI.WebControls.ListItem RadioButtonReport;
        protected global::System.Web.UI.WebControls.ListItem RadioButtonGUIAndReport;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divChannelRadioButtons;
        protected global::System.Web.UI.WebControls.DropDownList RadioButtonListChannels;
        protected global::System.Web.UI.WebControls.Literal LiteralMessagePreview;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMessageContent;
        protected global::System.Web.UI.WebControls.TextBox TextBoxMessage;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListSupportedVariables;
        protected global::System.Web.UI.WebControls.Label LabelError;
    }
}
