<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.ApplicationsSecurityControl" %>
<asp:Panel ID="PanelStatus" runat="server" Visible="false"><asp:Label ID="LabelStatus" runat="server" /></asp:Panel>
<asp:CheckBox ID="checkBoxEnableActiveDirectory" runat="server" Text="Active Directory login" />
Domain <asp:TextBox ID="txtDomainName" runat="server" />
<asp:Label ID="labelDomainNameError" runat="server" />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
