<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EventExpressions.IntegrityExpressionControl" %>
<asp:DropDownList ID="DropDownListDelay" runat="server">
<asp:ListItem Value="5" />
<asp:ListItem Value="10" />
<asp:ListItem Value="15" />
<asp:ListItem Value="30" />
<asp:ListItem Value="60" />
<asp:ListItem Value="120" />
<asp:ListItem Value="1440" />
</asp:DropDownList>
<asp:DropDownList ID="DropDownListMethod" runat="server">
<asp:ListItem Value="_DEVICE_ACTIVITY" />
<asp:ListItem Value="_VALID_POSITION" />
</asp:DropDownList>
<asp:DropDownList ID="DropDownListInvert" runat="server">
<asp:ListItem Value="True" />
<asp:ListItem Value="False" />
</asp:DropDownList>
