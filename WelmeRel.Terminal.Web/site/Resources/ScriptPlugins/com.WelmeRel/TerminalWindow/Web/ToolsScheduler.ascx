<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Web.ToolsScheduler" %>
<asp:Repeater ID="RepeaterTasks" runat="server">
<ItemTemplate>
<asp:Literal ID="LiteralName" runat="server" />
<asp:Literal ID="LiteralGroup" runat="server" />
<asp:Literal ID="LiteralExecCount" runat="server" />
<asp:Literal ID="LiteralLastExec" runat="server" />
<asp:Literal ID="LiteralNextExec" runat="server" />
<asp:Literal ID="LiteralState" runat="server" />
<asp:Literal ID="LiteralScheduler" runat="server" />
</ItemTemplate>
</asp:Repeater>
