<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.TargetFramework" %>
<asp:Panel ID="pnlInfo" runat="server" Visible="false"><asp:Label ID="lblInfo" runat="server" /></asp:Panel>
<asp:Panel ID="pnlError" runat="server" Visible="false"><asp:Label ID="lblError" runat="server" /></asp:Panel>
<asp:PlaceHolder ID="phUsingNet4" runat="server" Visible="false">The web site and the service run on .NET 4.</asp:PlaceHolder>
<asp:PlaceHolder ID="phActivate" runat="server" Visible="false">
<asp:PlaceHolder ID="phNoteForIIS" runat="server" Visible="false">The web site does not run on .NET 4.</asp:PlaceHolder>
<asp:PlaceHolder ID="phNoteForService" runat="server" Visible="false">The service does not run on .NET 4.</asp:PlaceHolder>
<asp:Button ID="btnActivate" runat="server" Text="Activate .NET 4" OnClick="Activate_Click" />
</asp:PlaceHolder>
