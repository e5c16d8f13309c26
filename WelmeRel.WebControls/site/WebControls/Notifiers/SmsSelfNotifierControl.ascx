<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.SmsSelfNotifierControl" %>
<asp:Label ID="LabelNotifierType" runat="server" />
<asp:CheckBox ID="SmsDriver" runat="server" Text="Driver" />
<asp:Literal ID="LiteralMessagePreview" runat="server" />
<div id="divMessageContent" runat="server">
<asp:TextBox ID="TextBoxMessage" runat="server" TextMode="MultiLine" />
<asp:DropDownList ID="DropDownListSupportedVariables" runat="server" />
</div>
<asp:DropDownList ID="DropDownListMode" runat="server">
<asp:ListItem Value="0" Text="Start" />
<asp:ListItem Value="1" Text="End" />
<asp:ListItem Value="2" Text="Both" />
</asp:DropDownList>
<asp:Label ID="LabelError" runat="server" />
