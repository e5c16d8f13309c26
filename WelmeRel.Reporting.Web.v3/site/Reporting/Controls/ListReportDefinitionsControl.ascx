<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ListReportDefinitionsControl" %>
<asp:Literal ID="LiteralNoReportDefinitions" runat="server" Text="No report definitions" />
<asp:GridView ID="GridViewReportDefinitions" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewReportDefinitions_RowCommand" OnRowDataBound="GridViewReportDefinitions_RowDataBound">
<Columns>
<asp:TemplateField HeaderText="Name"><ItemTemplate><asp:LinkButton ID="LinkButtonView" runat="server" CommandName="View" CommandArgument='<%# Eval("ID") %>' Text='<%# HttpUtility.HtmlEncode((string)Eval("Name")) %>' /></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="Description" HeaderText="Description" />
<asp:BoundField DataField="Type" HeaderText="Type" />
<asp:TemplateField><ItemTemplate>
<asp:LinkButton ID="LinkButtonRemoveReportDefinition" runat="server" CommandName="Remove" CommandArgument='<%# Eval("ID") %>' Text="Remove" />
<asp:LinkButton ID="LinkButtonConvertTemplate" runat="server" CommandName="Convert" CommandArgument='<%# Eval("ID") %>' Text="Convert" />
</ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Panel ID="ButtonBoxPanel" runat="server"><asp:Button ID="ButtonNewReportDefinition" runat="server" Text="New" OnClick="ButtonNewReportDefinition_Click" /></asp:Panel>
