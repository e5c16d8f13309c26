<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.NmeaListeners" %>
<%@ Register TagPrefix="uc" TagName="LoginImpersonateControl" Src="~/SiteAdmin/Controls/LoginImpersonateControl.ascx" %>
<uc:LoginImpersonateControl ID="ImpersonateLogin" runat="server" />
