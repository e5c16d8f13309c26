<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.SiteAdminRoleEditControl" %>
<%@ Register TagPrefix="uc" TagName="ApplicationPrivilegesControl" Src="~/SiteAdmin/Controls/ApplicationPrivilegesControl.ascx" %>
Name <asp:TextBox ID="TextBoxName" runat="server" />
Description <asp:TextBox ID="TextBoxDescription" runat="server" />
Members <asp:CheckBoxList ID="CheckBoxListUsers" runat="server" />
<uc:ApplicationPrivilegesControl ID="Privileges" runat="server" />
<asp:Label ID="LabelErrorMessage" runat="server" />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
<asp:Button ID="ButtonCancel" runat="server" Text="Cancel" OnClick="ButtonCancel_Click" />
<asp:Button ID="ButtonDelete" runat="server" Text="Delete" OnClick="ButtonDelete_Click" />
