<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reports.Web.ReportControl" %>
<asp:DropDownList ID="DropDownListReports" runat="server" />
<input type="button" id="btnOpenReport" runat="server" />
<asp:Label ID="LabelErrorMessage" runat="server" />
