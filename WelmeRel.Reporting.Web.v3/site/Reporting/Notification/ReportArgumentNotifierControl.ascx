<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Notification.ReportArgumentNotifierControl" %>
<asp:Label ID="LabelNotifierName" runat="server" />
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:Literal ID="LiteralMessagePreview" runat="server" />
<div id="divMessageContent" runat="server"></div>
<asp:TextBox ID="TextBoxMessage" runat="server" />
<asp:DropDownList ID="DropDownListSupportedVariables" runat="server" />
