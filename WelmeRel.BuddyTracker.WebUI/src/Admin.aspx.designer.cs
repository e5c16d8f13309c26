namespace WelmeRel.BuddyTracker.WebUI
{
    public partial class Admin
    {
        protected global::System.Web.UI.WebControls.LinkButton LinkButtonAdminUsers;
        protected global::System.Web.UI.WebControls.TextBox TextBoxSearchUsername;
        protected global::System.Web.UI.WebControls.TextBox TextBoxSearchEmail;
        protected global::System.Web.UI.WebControls.TextBox TextBoxSearchName;
        protected global::System.Web.UI.WebControls.TextBox TextBoxSearchSurname;
        protected global::System.Web.UI.WebControls.Button ButtonSearch;
        protected global::System.Web.UI.WebControls.Label LabelHits;
        protected global::System.Web.UI.WebControls.Label LabelErrorMessage;
        protected global::System.Web.UI.WebControls.MultiView MultiViewAdminMain;
        protected global::System.Web.UI.WebControls.View ViewAdminUsers;
        protected global::System.Web.UI.WebControls.GridView GridViewUsers;
        protected global::System.Web.UI.WebControls.View ViewEditUser2;
    }
}
