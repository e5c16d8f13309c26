<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ReportOverview" %>
<asp:Repeater ID="repeater_partOf" runat="server" />
<asp:Repeater ID="repeater_canView" runat="server" />
<asp:MultiView ID="multiView_email" runat="server">
<asp:View ID="view_email_noconfig" runat="server">
</asp:View>
<asp:View ID="view_email_nodevice" runat="server">
</asp:View>
<asp:View ID="view_email_repeater" runat="server">
<asp:Repeater ID="repeater_emailFrom" runat="server" />
</asp:View>
</asp:MultiView>
