<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Dispatch.Web.Controls.Notifiers.JobNotifierControl" %>
<asp:Label ID="lblNotifierTypeName" runat="server" />
<asp:Label ID="lblVariable" runat="server" />
<asp:DropDownList ID="ddlVariable" runat="server" />
<asp:Label ID="lblAcceptValue" runat="server" />
<asp:TextBox ID="tbAcceptValue" runat="server" />
<asp:Label ID="lblStartValue" runat="server" />
<asp:TextBox ID="tbStartValue" runat="server" />
<asp:Label ID="lblFinishValue" runat="server" />
<asp:TextBox ID="tbFinishValue" runat="server" />
