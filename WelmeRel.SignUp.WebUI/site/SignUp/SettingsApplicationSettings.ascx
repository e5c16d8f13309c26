<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SignUp.WebUI.SettingsApplicationSettings" %>
<asp:DropDownList ID="DropDownListApplicationTypes" runat="server" />
<asp:TextBox ID="TextBoxMaxUsers" runat="server" />
<asp:TextBox ID="TextBoxMaxSms" runat="server" />
<asp:TextBox ID="TextBoxExpire" runat="server" />
<asp:Button ID="ButtonUpdate" runat="server" OnClick="ButtonUpdate_Click" Text="Update" />
<asp:Label ID="LabelErrorMessage" runat="server" />
