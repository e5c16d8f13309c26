<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.HttpMessage.HttpMessageProviderControl" %>
<asp:TextBox ID="TextBoxProviderUrl" runat="server" />
<asp:Label ID="LabelUrlError" runat="server" />
<asp:TextBox ID="TextBoxProviderUsername" runat="server" />
<asp:Label ID="LabelUsernameError" runat="server" />
<asp:TextBox ID="TextBoxProviderPassword" runat="server" TextMode="Password" />
<asp:Label ID="LabelPasswordError" runat="server" />
<asp:TextBox ID="TextBoxProviderConfirmPassword" runat="server" TextMode="Password" />
<asp:Label ID="LabelConfirmPasswordError" runat="server" />
