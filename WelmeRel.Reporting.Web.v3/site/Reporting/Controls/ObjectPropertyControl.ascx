<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ObjectPropertyControl" %>
<asp:Label ID="Label" runat="server" />
<asp:DropDownList ID="DropDownListValues" runat="server" />
<asp:TextBox ID="TextBoxValue" runat="server" />
