<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EventExpressions.GeofenceExpressionControl" %>
<asp:DropDownList ID="DropDownListGeofenceTag" runat="server" />
<asp:DropDownList ID="DropDownListGeofenceAction" runat="server">
<asp:ListItem Value="1" />
<asp:ListItem Value="2" />
</asp:DropDownList>
<asp:Label ID="LabelMessage" runat="server" />
