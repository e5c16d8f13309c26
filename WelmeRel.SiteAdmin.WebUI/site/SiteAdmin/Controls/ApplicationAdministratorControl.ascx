<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.ApplicationAdministratorControl" %>
<asp:Label ID="LabelLicenceError" runat="server" />
<asp:PlaceHolder ID="PlaceHolderListAdministrators" runat="server">
<asp:PlaceHolder ID="PlaceHolderApplicationAdminEmptyWarning" runat="server" Visible="false">
<asp:Label ID="LabelNoApplicationAdminWarning" runat="server" Text="The application has no administrator." />
</asp:PlaceHolder>
<asp:GridView ID="GridViewUsers" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewUsers_RowCommand">
<Columns>
<asp:BoundField DataField="Username" HeaderText="Username" />
<asp:BoundField DataField="Name" HeaderText="Name" />
<asp:TemplateField><ItemTemplate><asp:LinkButton runat="server" CommandName="Remove" CommandArgument='<%# Eval("Username") %>' Text="Remove" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Button ID="ButtonViewAddAdministrator" runat="server" Text="Add administrator" OnClick="ButtonViewAddAdministrator_Click" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderAddAdmin" runat="server">
<asp:PlaceHolder ID="PlaceHolderNewExisting" runat="server">
<asp:RadioButton ID="RadioButtonAdminNew" runat="server" GroupName="AdminCreate" Text="New user" OnCheckedChanged="RadionButtonAdminCreate_CheckedChanged" />
<asp:RadioButton ID="RadioButtonAdminExisting" runat="server" GroupName="AdminCreate" Text="Existing user" OnCheckedChanged="RadionButtonAdminCreate_CheckedChanged" />
</asp:PlaceHolder>
<asp:MultiView ID="MultiViewAdminCreate" runat="server">
<asp:View ID="ViewAdminNew" runat="server">
Username <asp:TextBox ID="TextBoxAdminCreateUsername" runat="server" />
<asp:Label ID="LabelAdminCreateUsernameError" runat="server" />
<asp:RequiredFieldValidator ID="ReqValidatorUsername" runat="server" ControlToValidate="TextBoxAdminCreateUsername" ValidationGroup="AdminCreate" ErrorMessage="Username is required" />
<asp:RegularExpressionValidator ID="RegExpUsername" runat="server" ControlToValidate="TextBoxAdminCreateUsername" ValidationGroup="AdminCreate" ValidationExpression="[A-Za-z0-9_.@]{3,15}" ErrorMessage="Username must be 3 to 15 letters, digits, '_', '.' or '@'" />
Password <asp:TextBox ID="TextBoxPassword1" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator ID="RequiredFieldValidatorPassword" runat="server" ControlToValidate="TextBoxPassword1" ValidationGroup="AdminCreate" ErrorMessage="Password is required" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorPassword" runat="server" ControlToValidate="TextBoxPassword1" ValidationGroup="AdminCreate" ValidationExpression="[A-Za-z0-9]{3,}" ErrorMessage="Password must be at least 3 letters or digits" />
Confirm password <asp:TextBox ID="TextBoxPassword2" runat="server" TextMode="Password" />
<asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="TextBoxPassword2" ControlToCompare="TextBoxPassword1" ValidationGroup="AdminCreate" ErrorMessage="Passwords do not match" />
Name <asp:TextBox ID="TextBoxAdminCreateName" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidatorName" runat="server" ControlToValidate="TextBoxAdminCreateName" ValidationGroup="AdminCreate" ErrorMessage="Name is required" />
Surname <asp:TextBox ID="TextBoxAdminCreateSurname" runat="server" />
E-mail <asp:TextBox ID="TextBoxAdminCreateEmail" runat="server" />
<asp:Label ID="LabelAdminCreateEmailError" runat="server" />
</asp:View>
<asp:View ID="ViewAdmiExisting" runat="server">
<asp:TextBox ID="TextBoxAdminSearch" runat="server" />
<asp:Button ID="ButtonAdminSearch" runat="server" Text="Search" OnClick="ButtonAdminSearch_Clicked" />
<asp:DropDownList ID="DropDownListAdminMatches" runat="server" />
<asp:Label ID="LabelInvalidAdminSelectedError" runat="server" />
</asp:View>
</asp:MultiView>
<asp:PlaceHolder ID="PlaceHolderAddAdminButtons" runat="server">
<asp:Button ID="ButtonDoAddAdministrator" runat="server" Text="Add" OnClick="ButtonDoAddAdministrator_Click" />
<asp:Button ID="ButtonCancelAddAdministrator" runat="server" Text="Cancel" OnClick="ButtonCancelAddAdministrator_Click" />
</asp:PlaceHolder>
</asp:PlaceHolder>
