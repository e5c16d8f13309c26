<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ReportParameterSelectorControl" %>
<asp:PlaceHolder ID="PlaceHolderParameterInstances" runat="server"></asp:PlaceHolder>
