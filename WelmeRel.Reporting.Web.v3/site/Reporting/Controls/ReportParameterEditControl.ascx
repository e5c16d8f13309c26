<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ReportParameterEditControl" %>
<asp:DropDownList ID="DropDownListParamType" runat="server" OnSelectedIndexChanged="DropDownListParamType_SelectedValueChanged" AutoPostBack="true" />
<asp:PlaceHolder ID="PlaceHolderParameterInstance" runat="server"></asp:PlaceHolder>
<asp:Button ID="ButtonAdd" runat="server" Text="Add" OnClick="ButtonAdd_Clicked" />
<asp:Button ID="ButtonCancel" runat="server" Text="Cancel" OnClick="ButtonCancel_Clicked" />
