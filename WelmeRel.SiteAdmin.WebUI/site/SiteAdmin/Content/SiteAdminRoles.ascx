<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.SiteAdminRoles" %>
<%@ Register TagPrefix="uc" TagName="SiteAdminRolesControl" Src="~/SiteAdmin/Controls/SiteAdminRolesListControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="SiteAdminRoleEditControl" Src="~/SiteAdmin/Controls/SiteAdminRoleEditControl.ascx" %>
<asp:MultiView ID="MultiViewSiteAdminRoles" runat="server">
<asp:View ID="ViewSiteAdminRoles" runat="server"><uc:SiteAdminRolesControl ID="SiteAdminRolesList" runat="server" OnRoleSelected="SiteAdminRolesList_RoleSelected" /></asp:View>
<asp:View ID="ViewSiteAdminRoleEdit" runat="server"><uc:SiteAdminRoleEditControl ID="SiteAdminRoleEdit" runat="server" OnSave="SiteAdminRoleEdit_Save" OnCancel="SiteAdminRoleEdit_Cancel" OnDelete="SiteAdminRoleEdit_Delete" /></asp:View>
</asp:MultiView>
