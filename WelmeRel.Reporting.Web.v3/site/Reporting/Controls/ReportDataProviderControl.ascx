<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ReportDataProviderControl" %>
<%@ Register TagPrefix="uc" TagName="ObjectPropertyControl" Src="~/Reporting/Controls/ObjectPropertyControl.ascx" %>
<asp:Panel ID="ErrorMessagePanel" runat="server"></asp:Panel>
<asp:Label ID="ErrorLabel" runat="server" />
<asp:Panel ID="StatusMessagePanel" runat="server"></asp:Panel>
<asp:Label ID="SuccessLabel" runat="server" />
<asp:Panel ID="NoticeMessagePanel" runat="server"></asp:Panel>
<asp:Label ID="LabelNotice" runat="server" />
<asp:PlaceHolder ID="PlaceHolderListProviders" runat="server"></asp:PlaceHolder>
<asp:Literal ID="LiteralNoProviders" runat="server" />
<asp:GridView ID="GridViewReportProviders" runat="server" OnRowCommand="GridViewReportProviders_Command" AutoGenerateColumns="false"><Columns>
<asp:TemplateField><ItemTemplate><asp:LinkButton ID="LinkButtonProvider" runat="server" CommandName="Open" CommandArgument='<%# Eval("ID") %>' Text='<%# Eval("Name") %>' /></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="Type" />
</Columns></asp:GridView>
<asp:Panel ID="ButtonBoxPanel" runat="server"></asp:Panel>
<asp:Button ID="ButtonNew" runat="server" Text="New" OnClick="ButtonNew_Clicked" />
<asp:PlaceHolder ID="PlaceHolderManageProvider" runat="server"></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderConfigType" runat="server"></asp:PlaceHolder>
<asp:DropDownList ID="DropDownListProviderType" runat="server" />
<asp:Button ID="ButtonNext" runat="server" Text="Next" OnClick="ButtonNext_Clicked" />
<asp:PlaceHolder ID="PlaceHolderConfigColumns" runat="server"></asp:PlaceHolder>
<asp:TextBox ID="TextBoxDataProviderName" runat="server" />
<asp:TextBox ID="TextBoxDataProviderDescription" runat="server" />
<asp:GridView ID="GridViewColumns" runat="server" OnRowEditing="GridViewColumns_RowEditing" OnRowDeleting="GridViewColumns_RowDeleting" OnRowCancelingEdit="GridViewColumns_RowCancel" OnRowUpdating="GridViewColumns_RowUpdating" OnRowDataBound="GridViewColumns_RowDataBound" AutoGenerateColumns="false"><Columns>
<asp:TemplateField><ItemTemplate><%# Eval("Name") %></ItemTemplate><EditItemTemplate><asp:TextBox ID="TextBoxColName" runat="server" Text='<%# Eval("Name") %>' /></EditItemTemplate></asp:TemplateField>
<asp:BoundField DataField="TypeDisplayName" ReadOnly="true" />
<asp:TemplateField><ItemTemplate><%# Eval("FieldName") %></ItemTemplate><EditItemTemplate><asp:DropDownList ID="DropDownListColField" runat="server" /></EditItemTemplate></asp:TemplateField>
<asp:TemplateField><ItemTemplate><%# Eval("CustomField") %></ItemTemplate><EditItemTemplate><uc:ObjectPropertyControl ID="ColumnProperty" runat="server" /></EditItemTemplate></asp:TemplateField>
<asp:TemplateField><ItemTemplate><asp:LinkButton ID="LinkButtonEditColumn" runat="server" CommandName="Edit" Text="Edit" /> <asp:LinkButton ID="LinkButtonRemoveColumn" runat="server" CommandName="Delete" Text="Remove" /></ItemTemplate><EditItemTemplate><asp:LinkButton ID="LinkButtonUpdateColumn" runat="server" CommandName="Update" Text="Update" /> <asp:LinkButton ID="LinkButtonCancelColumn" runat="server" CommandName="Cancel" Text="Cancel" /></EditItemTemplate></asp:TemplateField>
</Columns></asp:GridView>
<asp:DropDownList ID="DropDownListColumnType" runat="server" />
<asp:Button ID="ButtonAddColumn" runat="server" Text="Add" OnClick="ButtonAddColumn_Clicked" />
<asp:GridView ID="GridViewResolutions" runat="server" OnRowDeleting="GridViewResolutions_RowDeleting" OnRowDataBound="GridViewResolutions_RowDataBound" AutoGenerateColumns="false"><Columns>
<asp:TemplateField><ItemTemplate><asp:Label ID="LabelResolutionType" runat="server" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField><ItemTemplate><uc:ObjectPropertyControl ID="ObjectPropertyControl" runat="server" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField><ItemTemplate><asp:LinkButton ID="LinkButtonRemoveResolution" runat="server" CommandName="Delete" Text="Remove" /></ItemTemplate></asp:TemplateField>
</Columns></asp:GridView>
<asp:DropDownList ID="DropDownListResolution" runat="server" />
<asp:Button ID="ButtonAddResolution" runat="server" Text="Add" OnClick="ButtonAddResolution_Clicked" />
<asp:Panel ID="SaveCancelButtonBox" runat="server"></asp:Panel>
<asp:Button ID="ButtonSaveProvider" runat="server" Text="Save" OnClick="ButtonSaveProvider_Clicked" />
<asp:Button ID="ButtonCancelProvider" runat="server" Text="Cancel" OnClick="ButtonCancelProvider_Clicked" />
<asp:Panel ID="BackButtonBox" runat="server"></asp:Panel>
<asp:Button ID="BackButton" runat="server" Text="Back" />
<input type="button" id="btnDelete" runat="server" value="Delete" />
<asp:Button ID="ButtonConfirmDelete" runat="server" Text="Confirm delete" OnClick="ButtonConfirmDelete_Click" />
