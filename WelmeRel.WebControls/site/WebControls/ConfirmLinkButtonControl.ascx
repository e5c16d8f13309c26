<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.ConfirmLinkButtonControl" %>
<asp:Panel ID="PanelConfirmLinkButtonWrapper" runat="server">
<asp:Panel ID="PanelPreConfirm" runat="server"><asp:LinkButton ID="LinkButtonPreConfirm" runat="server" /></asp:Panel>
<asp:Panel ID="PanelConfirm" runat="server">
<asp:Label ID="LabelConfirmMessage" runat="server" />
<asp:LinkButton ID="LinkButtonConfirmed" runat="server" />
<asp:LinkButton ID="LinkButtonCancel" runat="server" />
</asp:Panel>
</asp:Panel>
