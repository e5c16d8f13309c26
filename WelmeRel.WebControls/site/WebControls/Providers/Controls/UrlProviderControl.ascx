<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Providers.Controls.UrlProviderControl" %>
URL <asp:TextBox ID="TextBoxProviderUrl" runat="server" />
<asp:Label ID="LabelUrlError" runat="server" />
