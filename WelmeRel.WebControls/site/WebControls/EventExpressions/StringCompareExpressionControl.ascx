<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EventExpressions.StringCompareExpressionControl" %>
<asp:DropDownList ID="DropDownListMessageFields" runat="server" />
<asp:DropDownList ID="DropDownListRelOp" runat="server">
<asp:ListItem Value="EQUAL" />
<asp:ListItem Value="NOT_EQUAL" />
<asp:ListItem Value="GREATER" />
<asp:ListItem Value="GREATER_OR_EQUAL" />
<asp:ListItem Value="LESS" />
<asp:ListItem Value="LESS_OR_EQUAL" />
</asp:DropDownList>
<asp:TextBox ID="TextBoxCompareValue" runat="server" />
