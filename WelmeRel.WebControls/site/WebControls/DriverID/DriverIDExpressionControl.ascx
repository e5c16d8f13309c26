<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.DriverID.DriverIDExpressionControl" %>
<asp:DropDownList ID="DropDownListMessageFields" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListMessageFields_SelectedIndexChanged" />
<asp:CheckBox ID="CheckBoxStayLoggedIn" runat="server" />
<asp:CheckBox ID="CheckBoxAcceptZero" runat="server" />
