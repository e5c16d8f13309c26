<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.CreateNewReportControl" %>
<asp:DropDownList ID="DropDownListTemplates" runat="server" />
<asp:Button ID="ButtonNext" runat="server" Text="Next" OnClick="ButtonNext_Clicked" />
