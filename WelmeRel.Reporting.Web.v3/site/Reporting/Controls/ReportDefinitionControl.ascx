<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ReportDefinitionControl" %>
<%@ Register TagPrefix="uc" TagName="CreateNewReportControl" Src="~/Reporting/Controls/CreateNewReportControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ListReportDefinitionsControl" Src="~/Reporting/Controls/ListReportDefinitionsControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportDataProviderControl" Src="~/Reporting/Controls/ReportDataProviderControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportQueryControl" Src="~/Reporting/Controls/ReportQueryControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="SetupReportDefinitionControl" Src="~/Reporting/Controls/SetupReportDefinitionControl.ascx" %>
<asp:Panel ID="ErrorMessagePanel" runat="server" Visible="false"><asp:Label ID="ErrorLabel" runat="server" EnableViewState="false" /></asp:Panel>
<asp:Panel ID="StatusMessagePanel" runat="server" Visible="false"><asp:Label ID="SuccessLabel" runat="server" /></asp:Panel>
<asp:Panel ID="NoticeMessagePanel" runat="server" Visible="false"><asp:Label ID="LabelNotice" runat="server" EnableViewState="false" /></asp:Panel>
<asp:RadioButtonList ID="RadioButtonListView" runat="server" AutoPostBack="true" OnSelectedIndexChanged="RadioButtonListView_SelectedIndexChanged">
<asp:ListItem Text="Report definition" /><asp:ListItem Text="Query editor" /><asp:ListItem Text="Data providers" />
</asp:RadioButtonList>
<asp:MultiView ID="ReportDefinitionMultiView" runat="server">
<asp:View ID="ListReportDefinitionsView" runat="server" OnActivate="ListReportDefinitions_Activate">
<uc:ListReportDefinitionsControl ID="ListReportDefinitions" runat="server" OnView="ListReportDefinitions_View" OnNew="ListReportDefinitions_New" OnControlError="ControlError" />
</asp:View>
<asp:View ID="SetupReportDefinitionView" runat="server" OnActivate="SetupReportDefinition_Activate">
<uc:SetupReportDefinitionControl ID="SetupReportDefinition" runat="server" OnSave="SetupReportDefinition_Save" OnCancel="SetupReportDefinition_Cancel" OnQueryEditor="SetupReportDefinition_QueryEditor" OnControlError="ControlError" />
</asp:View>
<asp:View ID="QueryEditorView" runat="server" OnActivate="QueryEditorView_Activate">
<uc:ReportQueryControl ID="ReportQuery" runat="server" OnAdd="ReportQuery_Add" OnDeleting="ReportQuery_Deleting" OnDelete="ReportQuery_Delete" OnBack="ReportQuery_Back"
  OnControlError="ReportQuery_Error" OnControlWarning="ReportQuery_Warning" OnControlSuccess="ReportQuery_Success" />
</asp:View>
<asp:View ID="SetupDataProviderView" runat="server" OnActivate="SetupDataProviderView_Activate">
<uc:ReportDataProviderControl ID="SetupReportDataProvider" runat="server" OnSave="SetupReportDataProvider_Save" OnDelete="SetupReportDataProvider_Delete" OnControlError="SetupDataProvider_Error" />
</asp:View>
<asp:View ID="CreateNewReportView" runat="server" OnActivate="CreateNewReportView_Activate">
<uc:CreateNewReportControl ID="CreateNewReport" runat="server" OnControlError="NewReport_Error" />
</asp:View>
</asp:MultiView>
