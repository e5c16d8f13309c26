<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebUI.Mobile.PagePlugin.MobileControl" %>
<asp:TextBox ID="TextBoxRepository" runat="server" />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
