<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/BuddyTracker/WelmeRelComMaster.Master" Inherits="WelmeRel.BuddyTracker.WebUI.Admin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<asp:LinkButton ID="LinkButtonAdminUsers" runat="server" Text="Users" />
<asp:MultiView ID="MultiViewAdminMain" runat="server" ActiveViewIndex="0">
<asp:View ID="ViewAdminUsers" runat="server">
<asp:TextBox ID="TextBoxSearchUsername" runat="server" />
<asp:TextBox ID="TextBoxSearchEmail" runat="server" />
<asp:TextBox ID="TextBoxSearchName" runat="server" />
<asp:TextBox ID="TextBoxSearchSurname" runat="server" />
<asp:Button ID="ButtonSearch" runat="server" OnClick="ButtonSearch_Click" />
<asp:Label ID="LabelHits" runat="server" />
<asp:Label ID="LabelErrorMessage" runat="server" />
<asp:GridView ID="GridViewUsers" runat="server" AutoGenerateColumns="false" DataKeyNames="user_id" AllowPaging="true" OnPageIndexChanging="GridViewUsers_PageIndexChanging" OnSelectedIndexChanging="GridViewUsers_SelectedIndexChanging" OnRowUpdating="GridViewUsers_RowUpdating" OnRowDeleting="GridViewUsers_RowDeleting" OnRowCancelingEdit="GridViewUsers_CancelEdit" OnRowEditing="GridViewUsers_RowEditing">
<Columns>
<asp:TemplateField>
<ItemTemplate><%# Eval("username") %></ItemTemplate>
<EditItemTemplate><asp:TextBox ID="TextBoxEditUsername" runat="server" Text='<%# Eval("username") %>' /></EditItemTemplate>
</asp:TemplateField>
<asp:TemplateField>
<ItemTemplate><%# Eval("name") %></ItemTemplate>
<EditItemTemplate><asp:TextBox ID="TextBoxEditName" runat="server" Text='<%# Eval("name") %>' /></EditItemTemplate>
</asp:TemplateField>
<asp:TemplateField>
<ItemTemplate><%# Eval("surname") %></ItemTemplate>
<EditItemTemplate><asp:TextBox ID="TextBoxEditSurname" runat="server" Text='<%# Eval("surname") %>' /></EditItemTemplate>
</asp:TemplateField>
<asp:TemplateField>
<ItemTemplate><%# Eval("email") %></ItemTemplate>
<EditItemTemplate><asp:TextBox ID="TextBoxEditEmail" runat="server" Text='<%# Eval("email") %>' /></EditItemTemplate>
</asp:TemplateField>
<asp:TemplateField>
<ItemTemplate><%# Eval("active") %></ItemTemplate>
<EditItemTemplate><asp:TextBox ID="TextBoxEditPassword" runat="server" TextMode="Password" /><asp:CheckBox ID="CheckBoxEditActive" runat="server" Checked='<%# Convert.ToString(Eval("active")) == "1" || Convert.ToString(Eval("active")) == "True" %>' /></EditItemTemplate>
</asp:TemplateField>
<asp:TemplateField>
<ItemTemplate>
<asp:LinkButton runat="server" CommandName="Edit" Text="Edit" />
<asp:LinkButton ID="LinkButtonPrepairDelete" runat="server" CommandName="Select" Text="Delete" />
<asp:PlaceHolder ID="PolaceHolderConfirmDelete" runat="server" Visible="false"><asp:LinkButton runat="server" CommandName="Delete" Text="Confirm" /></asp:PlaceHolder>
</ItemTemplate>
<EditItemTemplate>
<asp:LinkButton runat="server" CommandName="Update" Text="Update" />
<asp:LinkButton runat="server" CommandName="Cancel" Text="Cancel" />
</EditItemTemplate>
</asp:TemplateField>
</Columns>
</asp:GridView>
</asp:View>
<asp:View ID="ViewEditUser2" runat="server" />
</asp:MultiView>
</asp:Content>
