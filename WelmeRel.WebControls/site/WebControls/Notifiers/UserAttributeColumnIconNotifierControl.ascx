<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.UserAttributeColumnIconNotifierControl" %>
<asp:Label ID="lblNotifierTypeName" runat="server" />
<asp:Label ID="lblHeader" runat="server" />
<asp:TextBox ID="tbHeader" runat="server" />
<asp:Label ID="lblStartValue" runat="server" />
<asp:DropDownList ID="ddlStartValue" runat="server" />
<asp:Label ID="lblEndValue" runat="server" />
<asp:DropDownList ID="ddlEndValue" runat="server" />
<asp:Label ID="lblError" runat="server" />
