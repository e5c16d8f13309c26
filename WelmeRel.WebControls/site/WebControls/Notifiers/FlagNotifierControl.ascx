<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.FlagNotifierControl" %>
<asp:Label ID="lblNotifierTypeName" runat="server" />
<asp:Label ID="lblOperationID" runat="server" />
<asp:DropDownList ID="ddlOperationID" runat="server" />
<asp:Label ID="lblError" runat="server" />
