<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.SiteAdminUserEditControl" %>
Username <asp:TextBox ID="TextBoxUsername" runat="server" />
Name <asp:TextBox ID="TextBoxName" runat="server" />
Surname <asp:TextBox ID="TextBoxSurname" runat="server" />
E-mail <asp:TextBox ID="TextBoxEmail" runat="server" />
Password <asp:TextBox ID="TextBoxPassword1" runat="server" TextMode="Password" />
Confirm password <asp:TextBox ID="TextBoxPassword2" runat="server" TextMode="Password" />
Roles <asp:CheckBoxList ID="CheckBoxListRoles" runat="server" />
<asp:Label ID="LabelErrorMessage" runat="server" />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
<asp:Button ID="ButtonCancel" runat="server" Text="Cancel" OnClick="ButtonCancel_Click" />
<asp:Button ID="ButtonDelete" runat="server" Text="Delete" OnClick="ButtonDelete_Click" />
