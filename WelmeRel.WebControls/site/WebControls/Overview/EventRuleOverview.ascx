<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Overview.EventRuleOverview" %>
<asp:Repeater ID="repeater_partOf" runat="server"><ItemTemplate><%# Eval("Rule.Name") %> </ItemTemplate></asp:Repeater>
<asp:Repeater ID="repeater_alarmsFrom" runat="server" OnItemDataBound="EventRuleAccessRepeater_DataBound">
<ItemTemplate><%# Eval("Rule.Name") %> <asp:Repeater ID="repeater_tagAccess" runat="server"><ItemTemplate><%# Container.DataItem %> </ItemTemplate></asp:Repeater></ItemTemplate>
</asp:Repeater>
<asp:MultiView ID="multiView_email" runat="server">
<asp:View ID="view_email_noconfig" runat="server" />
<asp:View ID="view_email_nodevice" runat="server" />
<asp:View ID="view_email_repeater" runat="server">
<asp:Repeater ID="repeater_emailFrom" runat="server" OnItemDataBound="EventRuleNotificationsRepeater_DataBound">
<ItemTemplate><%# Eval("Rule.Name") %>
<asp:Repeater ID="repeater_lastNotifications" runat="server"><ItemTemplate><%# Eval("TimeQueued") %> <%# Eval("TimeDelivered") %> </ItemTemplate></asp:Repeater>
<asp:Repeater ID="repeater_tagAccess" runat="server"><ItemTemplate><%# Container.DataItem %> </ItemTemplate></asp:Repeater>
</ItemTemplate>
</asp:Repeater>
</asp:View>
</asp:MultiView>
<asp:MultiView ID="multiView_sms" runat="server">
<asp:View ID="view_sms_noconfig" runat="server" />
<asp:View ID="view_sms_nodevice" runat="server" />
<asp:View ID="view_sms_repeater" runat="server">
<asp:Repeater ID="repeater_smsFrom" runat="server" OnItemDataBound="EventRuleNotificationsRepeater_DataBound">
<ItemTemplate><%# Eval("Rule.Name") %>
<asp:Repeater ID="repeater_lastNotifications" runat="server"><ItemTemplate><%# Eval("TimeQueued") %> <%# Eval("TimeDelivered") %> </ItemTemplate></asp:Repeater>
<asp:Repeater ID="repeater_tagAccess" runat="server"><ItemTemplate><%# Container.DataItem %> </ItemTemplate></asp:Repeater>
</ItemTemplate>
</asp:Repeater>
</asp:View>
</asp:MultiView>
