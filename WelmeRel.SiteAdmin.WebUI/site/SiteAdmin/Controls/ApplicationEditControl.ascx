<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.ApplicationEditControl" %>
<%@ Register TagPrefix="uc" TagName="ApplicationSummary" Src="~/SiteAdmin/Controls/ApplicationSummary.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationAdministratorControl" Src="~/SiteAdmin/Controls/ApplicationAdministratorControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationTagsControl" Src="~/SiteAdmin/Controls/ApplicationTagsControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationPropertiesControl" Src="~/SiteAdmin/Controls/ApplicationPropertiesControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="LocalizationControl" Src="~/SiteAdmin/Controls/LocalizationControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="AutoLogoutControl" Src="~/SiteAdmin/Controls/AutoLogoutControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationWorkspaceControl" Src="~/SiteAdmin/Controls/ApplicationWorkspaceControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationQuotasControl" Src="~/SiteAdmin/Controls/ApplicationQuotasControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationPrivilegesControl" Src="~/SiteAdmin/Controls/ApplicationPrivilegesControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationTemplateControl" Src="~/SiteAdmin/Controls/ApplicationTemplateControl.ascx" %>
<asp:HiddenField ID="VisibleFieldset" runat="server" />
<uc:ApplicationSummary ID="ApplicationSummary" runat="server" />
<asp:Image ID="SummaryErrorImage" runat="server" Visible="false" AlternateText="Error" />
Name <asp:TextBox ID="TextBoxApplicatinName" runat="server" />
<asp:Label ID="LabelApplicationNameError" runat="server" />
Description <asp:TextBox ID="TextBoxDescription" runat="server" />
<asp:PlaceHolder ID="PlaceHolderIsUpdating" runat="server" Visible="false">
<asp:Button ID="ButtonIsUpdating" runat="server" Text="Refresh" OnClick="ButtonIsUpdating_Click" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderWrapper" runat="server">
<uc:ApplicationAdministratorControl ID="ApplicationAdministrator" runat="server" />
<asp:PlaceHolder ID="PlaceHolderApplicationTags" runat="server"><uc:ApplicationTagsControl ID="ApplicationTags" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderApplicationProperties" runat="server"><uc:ApplicationPropertiesControl ID="ApplicationProperties" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderLocalization" runat="server"><uc:LocalizationControl ID="LocalizationControl" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderAutoLogout" runat="server"><uc:AutoLogoutControl ID="AutoLogoutControl" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderWorkspace" runat="server"><uc:ApplicationWorkspaceControl ID="ApplicationWorkspace" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderApplicationQuotas" runat="server"><uc:ApplicationQuotasControl ID="ApplicationQuotas" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderApplicationPrivileges" runat="server"><uc:ApplicationPrivilegesControl ID="ApplicationPrivileges" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderTemplate" runat="server"><uc:ApplicationTemplateControl ID="ApplicationTemplate" runat="server" /></asp:PlaceHolder>
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
<asp:Button ID="ButtonCancel" runat="server" Text="Cancel" OnClick="ButtonCancel_Click" />
<input type="button" id="btnDelte" runat="server" value="Delete" />
<asp:Button ID="ButtonConfirmDelete" runat="server" Text="Confirm delete" OnClick="ButtonConfirmDelete_Click" />
</asp:PlaceHolder>
