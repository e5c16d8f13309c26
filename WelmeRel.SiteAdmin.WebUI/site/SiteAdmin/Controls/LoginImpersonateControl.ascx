<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.LoginImpersonateControl" %>
<input type="hidden" id="hfUID" runat="server" />
<input type="hidden" id="hfAID" runat="server" />
<asp:Button ID="LoginImpersonated" runat="server" Text="Log in as" OnClick="LoginImpersonated_Clicked" />
