<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Providers.Controls.EmailSmtpProviderControl" %>
<asp:TextBox ID="TextBoxSenderAddress" runat="server" />
<asp:Label ID="LabelSenderAddressError" runat="server" />
<asp:TextBox ID="TextBoxSMTPHostname" runat="server" />
<asp:Label ID="LabelSMTPHostnameError" runat="server" />
<asp:TextBox ID="TextBoxSMTPPort" runat="server" />
<asp:Label ID="LabelSMTPPortError" runat="server" />
<asp:TextBox ID="TextBoxSMTPUsername" runat="server" />
<asp:TextBox ID="TextBoxSMTPPassword" runat="server" TextMode="Password" />
<asp:Label ID="LabelSMTPPasswordError" runat="server" />
<asp:CheckBox ID="CheckBoxSSL" runat="server" />
