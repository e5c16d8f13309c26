<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.SiteAdminRolesControl" %>
<asp:GridView ID="GridViewRoles" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewRoles_RowCommand">
<Columns>
<asp:BoundField DataField="Name" HeaderText="Name" />
<asp:BoundField DataField="Description" HeaderText="Description" />
<asp:TemplateField><ItemTemplate>
<asp:LinkButton runat="server" CommandName="EditRole" CommandArgument='<%# Eval("ID") %>' Text="Edit" />
<asp:LinkButton runat="server" CommandName="CopyRole" CommandArgument='<%# Eval("ID") %>' Text="Copy" />
</ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Label ID="LabelNoRoles" runat="server" Text="No roles found." Visible="false" />
