<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.SettingsScript" %>
<%@ Register TagPrefix="uc" TagName="JSSettingsControl" Src="~/WebControls/JSSettingsControl.ascx" %>
<uc:JSSettingsControl ID="JSSettingsControl1" runat="server" />
