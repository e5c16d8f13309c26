<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Cleanup.CleanupControl" %>
<asp:Repeater ID="RepeaterItems" runat="server"><ItemTemplate>
<asp:Label ID="LabelItem" runat="server" />
<asp:HiddenField ID="HiddenFieldTypeID" runat="server" />
<asp:DropDownList ID="DropDownListPeriod" runat="server" />
</ItemTemplate></asp:Repeater>
