<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.ServerHostnameControl" %>
<asp:Panel ID="PanelStatus" runat="server" Visible="false"><asp:Label ID="LabelStatus" runat="server" /></asp:Panel>
Server hostname <asp:TextBox ID="TextBoxHostname" runat="server" />
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Click" />
<asp:Label ID="LabelSaveMessage" runat="server" />
