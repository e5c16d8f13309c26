<%@ Page Language="C#" AutoEventWireup="true" EnableEventValidation="false" Inherits="WelmeRel.Reports.Web.DistanceReport.DistanceReport" %>
<%@ Register TagPrefix="uc" TagName="StoredReportControl" Src="~/Reports/StoredReportControl.ascx" %>
<html>
<head runat="server"><title>Distance report</title></head>
<body>
<form id="form1" runat="server">
<uc:StoredReportControl ID="StoredReportControl" runat="server" EnablePaging="true" EnablePrinting="true"
  OnBindReport="StoredReportControl_BindReport" OnCollectReport="StoredReportControl_CollectReport" OnRenderReport="StoredReportControl_RenderReport"
  OnPageNext="StoredReportControl_Next" OnPagePrevious="StoredReportControl_Previous" OnFillDropDownListPeriodSkip="StoredReportControl_FillDropDownListPeriodSkip">
<EditInsertParametersTemplate>
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:CheckBoxList ID="CheckBoxListUsers" runat="server" />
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
