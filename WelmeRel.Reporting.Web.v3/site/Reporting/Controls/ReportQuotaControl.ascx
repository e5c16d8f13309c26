<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ReportQuotaControl" %>
<asp:CheckBox ID="CBBatchReportProcessingQuota" runat="server" Text="Update" Visible="false" />
Report processing quota (hours) <asp:TextBox ID="TextBoxReportProcessingQuota" runat="server" />
<asp:Label ID="LabelReportProcessingQuotaError" runat="server" />
<asp:CheckBox ID="CBBatchReportRenderingQuota" runat="server" Text="Update" Visible="false" />
Report rendering quota (minutes) <asp:TextBox ID="TextBoxReportRenderingQuota" runat="server" />
<asp:Label ID="LabelReportRenderingQuotaError" runat="server" />
