<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.SetupReportDefinitionControl" %>
<%@ Register TagPrefix="uc" TagName="ReportLayoutControl" Src="~/Reporting/Controls/ReportLayoutControl.ascx" %>
<asp:Panel ID="ErrorMessagePanel" runat="server"></asp:Panel>
<asp:Label ID="ErrorLabel" runat="server" />
<asp:Panel ID="PanelTypedParameterHelp" runat="server"></asp:Panel>
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:RequiredFieldValidator ID="NameRequiredValidator" runat="server" ControlToValidate="TextBoxName" />
<asp:TextBox ID="TextBoxDescription" runat="server" />
<asp:PlaceHolder ID="PlaceHolderTableEditor" runat="server"></asp:PlaceHolder>
<uc:ReportLayoutControl ID="ReportLayout" runat="server" />
<asp:DropDownList ID="DropDownListQuerySelector" runat="server" />
<asp:Button ID="QueryEditorButton" runat="server" Text="Query editor" OnClick="QueryEditorButton_Click" />
<asp:Panel ID="ExportTemplatePanel" runat="server"></asp:Panel>
<asp:Button ID="ExportTemplateButton" runat="server" Text="Export" OnClick="ExportTemplateButton_Click" />
<div id="ErrorExportTemplate" runat="server"></div>
<asp:Panel ID="ButtonBoxPanel" runat="server"></asp:Panel>
<asp:Button ID="ButtonSaveReportDefinition" runat="server" Text="Save" OnClick="ButtonSaveReportDefinition_Click" />
<asp:Button ID="ButtonCancelReportDefinition" runat="server" Text="Cancel" OnClick="ButtonCancelReportDefinition_Click" />
<asp:Panel ID="BackButtonBoxPanel" runat="server"></asp:Panel>
<asp:Button ID="ButtonBack" runat="server" Text="Back" />
