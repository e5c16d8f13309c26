<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Overview.PrivilegeOverview" %>
<asp:Repeater ID="privilegeRepeater" runat="server" OnItemDataBound="PrivilegeRepeater_ItemDataBound">
<ItemTemplate>
<%# Eval("Privilege.Name") %>
<asp:PlaceHolder ID="phObjects" runat="server" Visible="false">
<asp:Repeater ID="boRepeater" runat="server"><ItemTemplate><%# Eval("BO.Name") %> </ItemTemplate></asp:Repeater>
</asp:PlaceHolder>
</ItemTemplate>
</asp:Repeater>
