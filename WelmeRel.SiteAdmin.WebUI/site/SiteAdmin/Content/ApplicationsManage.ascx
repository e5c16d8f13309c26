<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.ApplicationsManage" %>
<%@ Register TagPrefix="uc" TagName="SiteAdminApplicationsControl" Src="~/SiteAdmin/Controls/SiteAdminApplicationsListControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationEditControl" Src="~/SiteAdmin/Controls/ApplicationEditControl.ascx" %>
<asp:MultiView ID="MultiViewApplicationManagement" runat="server">
<asp:View ID="ViewSearchApplicatins" runat="server"><uc:SiteAdminApplicationsControl ID="ApplicationSearch" runat="server" OnApplicationSelected="ApplicationSearch_ApplicationSelected" /></asp:View>
<asp:View ID="ViewManageApplication" runat="server"><uc:ApplicationEditControl ID="ApplicationEdit" runat="server" OnCancel="ApplicationEdit_Cancel" OnSaved="ApplicationEdit_Save" OnDeleted="ApplicationEdit_Delete" /></asp:View>
</asp:MultiView>
