<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SignUp.WebUI.SettingsSignUpSites" %>
<asp:TextBox ID="TextBoxReferrerURL" runat="server" />
<asp:Button ID="ButtonAddReferrer" runat="server" OnClick="ButtonAddReferrer_Click" Text="Add" />
<asp:GridView ID="GridViewReferrers" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewReferrers_RowCommand" OnRowDeleting="GridViewReferrers_RowDeleteing">
<Columns>
<asp:TemplateField><ItemTemplate><%# Container.DataItem %> <asp:LinkButton runat="server" CommandName="Delete" CommandArgument='<%# Container.DataItem %>' Text="Delete" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Label ID="LabelErrorMessage" runat="server" />
