<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EventExpressions.DerivateMessageExpressionControl" %>
<asp:DropDownList ID="DropDownListMessageFields" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListMessageFields_SelectedIndexChanged" />
<asp:DropDownList ID="DropDownListDenominator" runat="server">
<asp:ListItem Value="Time" />
<asp:ListItem Value="Distance" />
</asp:DropDownList>
<asp:DropDownList ID="DropDownListRelOp" runat="server">
<asp:ListItem Value="GREATER" />
<asp:ListItem Value="LESS" />
</asp:DropDownList>
<asp:TextBox ID="TextBoxCompareValue" runat="server" />
<asp:Label ID="LabelUnit" runat="server" />
<asp:TextBox ID="TextBoxDeltaThreshold" runat="server" />
<asp:Label ID="LabelThreadshold" runat="server" />
