<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Providers.Controls.ProxyMessageProviderControl" %>
<asp:HiddenField ID="HiddenFieldID" runat="server" />
Username <asp:TextBox ID="TextBoxUsername" runat="server" />
<asp:Label ID="LabelUsernameError" runat="server" />
Password <asp:TextBox ID="TextBoxPwd1" runat="server" TextMode="Password" />
<asp:Label ID="LabelPasswordError" runat="server" />
Confirm password <asp:TextBox ID="TextBoxPwd2" runat="server" TextMode="Password" />
<asp:Label ID="LabelConfirmPasswordError" runat="server" />
