<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.SiteAdminUsersControl" %>
<asp:TextBox ID="TextBoxSearch" runat="server" />
<asp:Button ID="ButtonSearch" runat="server" Text="Search" OnClick="ButtonSearch_Click" />
<asp:Button ID="ButtonNewUser" runat="server" Text="New user" OnClick="ButtonNewUser_Click" />
<asp:GridView ID="GridViewUsers" runat="server" AutoGenerateColumns="false" DataKeyNames="Id" OnSelectedIndexChanged="GridViewUsers_SelectedIndexChanged">
<Columns>
<asp:ButtonField CommandName="Select" DataTextField="Username" HeaderText="Username" />
<asp:BoundField DataField="Name" HeaderText="Name" />
<asp:BoundField DataField="Surname" HeaderText="Surname" />
<asp:BoundField DataField="Email" HeaderText="E-mail" />
</Columns>
</asp:GridView>
<asp:Label ID="LabelNoUsers" runat="server" Text="No users found." Visible="false" />
