<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Overview.GeneralOverview" %>
<asp:Repeater ID="tagRepeater" runat="server"><ItemTemplate><%# Eval("Name") %> </ItemTemplate></asp:Repeater>
<asp:Repeater ID="viewRepeater" runat="server"><ItemTemplate><%# Eval("Name") %> </ItemTemplate></asp:Repeater>
<asp:Repeater ID="roleRepeater" runat="server"><ItemTemplate><%# Eval("Name") %> </ItemTemplate></asp:Repeater>
<asp:Repeater ID="accumulatorRepeater" runat="server" OnItemDataBound="accumulatorRepeater_ItemDataBound">
<ItemTemplate><asp:Literal ID="nameLiteral" runat="server" /> <asp:Literal ID="valueLiteral" runat="server" /> <asp:Literal ID="odometerType" runat="server" /></ItemTemplate>
</asp:Repeater>
