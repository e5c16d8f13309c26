<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.GeofenceManagerControl" %>
<asp:Literal ID="LiteralPolyInstructions" runat="server" />
<asp:Literal ID="LiteralPolylineInstructions" runat="server" />
<input type="hidden" id="hidGFCAdminMode" runat="server" />
