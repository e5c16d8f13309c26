<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.MessagingSms" %>
<%@ Register TagPrefix="uc" TagName="SmsRoutingControl" Src="~/WebControls/SmsRoutingControl.ascx" %>
<uc:SmsRoutingControl ID="SmsRoutingControl" runat="server" />
