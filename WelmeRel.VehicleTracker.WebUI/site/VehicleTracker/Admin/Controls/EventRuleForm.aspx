<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Admin.Controls.EventRuleForm" MasterPageFile="~/VehicleTracker/Admin/Master/AdministrationMaster.master" %>
<%@ Register TagPrefix="uc" TagName="EventRuleWindowControl" Src="~/WebControls/EventRuleWindowControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<input type="hidden" id="ScrolledY" runat="server" />
<uc:EventRuleWindowControl ID="EventRuleControl" runat="server" />
</asp:Content>
