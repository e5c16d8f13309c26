<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.ApplicationSummaryControl" %>
<%@ Register TagPrefix="uc" TagName="LoginImpersonateControl" Src="~/SiteAdmin/Controls/LoginImpersonateControl.ascx" %>
<uc:LoginImpersonateControl ID="ImpersonateLogin" runat="server" />
<asp:Label ID="LabelApplicationType" runat="server" />
<a id="ImpersonateLink" runat="server">Log in to the application</a>
<asp:HyperLink ID="LinkApplicationURL" runat="server" />
