<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.SiteSettingsListByNamespaceControl" %>
<asp:Panel ID="ErrorMessagePanel" runat="server" Visible="false"><asp:Label ID="LabelErrorMessage" runat="server" /></asp:Panel>
<asp:Panel ID="StatusMessagePanel" runat="server" Visible="false"><asp:Label ID="LabelStatusMessage" runat="server" /></asp:Panel>
<asp:HiddenField ID="HiddenFieldSettingsNamespace" runat="server" />
<asp:PlaceHolder ID="PlaceHolderSettingsListControl1" runat="server" />
<asp:Button ID="ButtonSaveSettings" runat="server" Text="Save" OnClick="ButtonSaveSettings_Click" />
