<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EventExpressions.DigitalMessageExpressionControl" %>
<asp:DropDownList ID="DropDownListMessageFields" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListMessageFields_SelectedIndexChanged" />
<asp:DropDownList ID="DropDownListRelOp" runat="server">
<asp:ListItem Value="EQUAL" />
<asp:ListItem Value="NOT_EQUAL" />
</asp:DropDownList>
<asp:DropDownList ID="DropDownListValue" runat="server">
<asp:ListItem Value="True" />
<asp:ListItem Value="False" />
</asp:DropDownList>
