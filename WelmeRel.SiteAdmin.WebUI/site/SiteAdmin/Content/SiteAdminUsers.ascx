<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.SiteAdminUsers" %>
<%@ Register TagPrefix="uc" TagName="SiteAdminUsersControl" Src="~/SiteAdmin/Controls/SiteAdminUsersListControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="SiteAdminUserEditControl" Src="~/SiteAdmin/Controls/SiteAdminUserEditControl.ascx" %>
<asp:MultiView ID="MultiViewSiteAdminUsers" runat="server">
<asp:View ID="ViewSiteAdminUsers" runat="server"><uc:SiteAdminUsersControl ID="SiteAdminUsersList" runat="server" OnUserSelected="SiteAdminUsersList_UserSelected" /></asp:View>
<asp:View ID="ViewSiteAdminUserEdit" runat="server"><uc:SiteAdminUserEditControl ID="SiteAdminUserEdit" runat="server" OnSave="SiteAdminUserEdit_Save" OnCancel="SiteAdminUserEdit_Cancel" OnDelete="SiteAdminUserEdit_Delete" /></asp:View>
</asp:MultiView>
