<%@ Page Language="C#" AutoEventWireup="true" EnableEventValidation="false" Inherits="WelmeRel.Reports.Web.EventReport.EventReport" %>
<%@ Register TagPrefix="uc" TagName="StoredReportControl" Src="~/Reports/StoredReportControl.ascx" %>
<html>
<head runat="server"><title>Event report</title></head>
<body>
<form id="form1" runat="server">
<uc:StoredReportControl ID="ReportCreateorControl" runat="server" EnablePaging="true" EnablePrinting="true"
  OnBindReport="ReportCreateorControl_BindReport" OnCollectReport="ReportCreateorControl_CollectReport" OnRenderReport="ReportCreateorControl_RenderReport"
  OnPageNext="ReportCreateorControl_Next" OnPagePrevious="ReportCreateorControl_Previous" OnFillDropDownListPeriodSkip="ReportCreateorControl_FillDropDownListPeriodSkip">
<EditInsertParametersTemplate>
<asp:TextBox ID="TextBoxReportName" runat="server" />
<asp:DropDownList ID="DropDownListEventRules" runat="server" />
<asp:CheckBox ID="CheckBoxUserReport" runat="server" Text="User report" AutoPostBack="true" OnCheckedChanged="CheckBoxUserReport_CheckedChanged" />
<asp:PlaceHolder ID="PlaceHolderUsers" runat="server"><asp:CheckBoxList ID="CheckBoxListUsers" runat="server" /></asp:PlaceHolder>
<asp:RadioButton ID="RadioButtonDaily" runat="server" Text="Daily" GroupName="Period" />
<asp:RadioButton ID="RadioButtonWeekly" runat="server" Text="Weekly" GroupName="Period" />
<asp:RadioButton ID="RadioButtonMonthly" runat="server" Text="Monthly" GroupName="Period" />
<asp:RadioButton ID="RadioButtonCustom" runat="server" Text="Custom" GroupName="Period" />
<asp:CheckBoxList ID="ChekcBoxListDaysInWeek" runat="server" />
<asp:Calendar ID="CalendarFrom" runat="server" />
<asp:Calendar ID="CalendarTo" runat="server" />
<asp:CheckBox ID="CheckBoxFullDay" runat="server" Text="Full day" AutoPostBack="true" OnCheckedChanged="CheckBoxFullDay_CheckedChanged" />
<asp:DropDownList ID="DropDownListTimeFilterFrom" runat="server" />
<asp:DropDownList ID="DropDownListTimeFilterTo" runat="server" />
</EditInsertParametersTemplate>
<RenderAreaTemplate>
<asp:Xml ID="ReportXml" runat="server" />
</RenderAreaTemplate>
</uc:StoredReportControl>
<asp:Label ID="LabelError" runat="server" />
</form>
</body>
</html>
