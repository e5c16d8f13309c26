<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.SettingsLocalization" %>
<%@ Register TagPrefix="uc" TagName="LocalizationControl" Src="~/SiteAdmin/Controls/LocalizationControl.ascx" %>
<asp:Panel ID="ErrorMessagePanel" runat="server" Visible="false"><asp:Label ID="ErrorLabel" runat="server" /></asp:Panel>
<asp:Panel ID="StatusMessagePanel" runat="server" Visible="false"><asp:Label ID="SuccessLabel" runat="server" /></asp:Panel>
<uc:LocalizationControl ID="LocalizationControl" runat="server" OnRequiresSave="LocalizationControl_RequiresSave" />
<asp:Panel ID="ButtonBoxPanel" runat="server" Visible="false">
<asp:Label ID="NeedsSave" runat="server" Visible="false" Text="The settings have changed and need to be saved." />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
<asp:Button ID="ButtonCancel" runat="server" Text="Cancel" OnClick="ButtonCancel_Click" />
</asp:Panel>
