<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Dispatch.Web.Controls.EventExpressions.JobExpressionControl" %>
<asp:Label ID="lblTolerance" runat="server" />
<asp:TextBox ID="tbTolerance" runat="server" />
<asp:Label ID="lblToleranceUnit" runat="server" />
