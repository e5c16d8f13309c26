<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SignUp.WebUI.SettingsDeviceOptions" %>
<asp:CheckBoxList ID="CheckBoxListProtocols" runat="server" OnDataBound="CheckBoxListProtocols_DataBound" />
<asp:Button ID="ButtonUpdate" runat="server" OnClick="ButtonUpdate_Click" Text="Update" />
<asp:Label ID="LabelErrorMessage" runat="server" />
