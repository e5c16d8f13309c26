<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.DriverID.DriverIDNotifierControl" %>
<asp:Label ID="lblNotifierTypeName" runat="server" />
<asp:Label ID="lblError" runat="server" />
