<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.SiteAdminApplicationsControl" %>
<asp:TextBox ID="TextBoxSearch" runat="server" />
<asp:Button ID="ButtonSearch" runat="server" Text="Search" OnClick="ButtonSearch_Click" />
<asp:GridView ID="GridViewApplications" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" OnSelectedIndexChanged="GridViewApplications_SelectedIndexChanged">
<Columns>
<asp:ButtonField CommandName="Select" DataTextField="Name" HeaderText="Name" />
<asp:BoundField DataField="Description" HeaderText="Description" />
</Columns>
</asp:GridView>
<asp:Label ID="LabelNoApplications" runat="server" Text="No applications found." Visible="false" />
