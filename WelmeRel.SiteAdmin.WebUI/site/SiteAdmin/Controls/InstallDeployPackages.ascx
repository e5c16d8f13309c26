<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.InstallDeployPackages" %>
<%@ Register TagPrefix="uc" TagName="DeployStatus" Src="~/SiteAdmin/Content/DeployStatus.ascx" %>
<uc:DeployStatus ID="DeployStatus" runat="server" />
