<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.CreateNewReportControl" %>
<asp:DropDownList ID="DropDownListTemplates" runat="server" />
<asp:Button ID="ButtonNext" runat="server" OnClick="ButtonNext_Clicked" />
