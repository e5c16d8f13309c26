<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.SettingsSession" %>
<%@ Register TagPrefix="uc" TagName="AutoLogoutControl" Src="~/SiteAdmin/Controls/AutoLogoutControl.ascx" %>
<asp:Panel ID="ErrorMessagePanel" runat="server" Visible="false"><asp:Label ID="ErrorLabel" runat="server" /></asp:Panel>
<asp:Panel ID="StatusMessagePanel" runat="server" Visible="false"><asp:Label ID="SuccessLabel" runat="server" /></asp:Panel>
<uc:AutoLogoutControl ID="AutoLogoutControl" runat="server" OnRequiresSave="LocalizationControl_RequiresSave" />
<asp:Panel ID="ButtonBoxPanel" runat="server" Visible="false">
<asp:Label ID="NeedsSave" runat="server" Visible="false" Text="The settings have changed and need to be saved." />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
<asp:Button ID="ButtonCancel" runat="server" Text="Cancel" OnClick="ButtonCancel_Click" />
</asp:Panel>
