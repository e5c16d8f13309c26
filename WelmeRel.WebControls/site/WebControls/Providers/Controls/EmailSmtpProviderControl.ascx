<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Providers.Controls.EmailSmtpProviderControl" %>
Sender address <asp:TextBox ID="TextBoxSenderAddress" runat="server" />
<asp:Label ID="LabelSenderAddressError" runat="server" />
SMTP host <asp:TextBox ID="TextBoxSMTPHostname" runat="server" />
<asp:Label ID="LabelSMTPHostnameError" runat="server" />
SMTP port <asp:TextBox ID="TextBoxSMTPPort" runat="server" />
<asp:Label ID="LabelSMTPPortError" runat="server" />
SMTP username <asp:TextBox ID="TextBoxSMTPUsername" runat="server" />
SMTP password <asp:TextBox ID="TextBoxSMTPPassword" runat="server" TextMode="Password" />
<asp:Label ID="LabelSMTPPasswordError" runat="server" />
<asp:CheckBox ID="CheckBoxSSL" runat="server" Text="SSL" />
