<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.BuddyTracker.WebUI.Register" %>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="registrationId" runat="server" />
<div id="MessageContainer" runat="server"><asp:HyperLink ID="LinkLogin2" runat="server" Text="Log in" NavigateUrl="Index.aspx" /></div>
<asp:TextBox ID="TextBoxScreenname" runat="server" />
<asp:RegularExpressionValidator ID="RegExpUsername" runat="server" ValidationExpression="[\w.@-]{1,15}" ControlToValidate="TextBoxScreenname" />
<asp:CustomValidator ID="ValidateUsername" runat="server" ControlToValidate="TextBoxScreenname" OnServerValidate="ValidateUsername_OnServerValidate" />
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:TextBox ID="TextBoxSurname" runat="server" />
<asp:TextBox ID="TextBoxEmail" runat="server" />
<asp:RegularExpressionValidator ID="EmailValidator" runat="server" ValidationExpression="\S+@\S+\.\S+" ControlToValidate="TextBoxEmail" />
<asp:RequiredFieldValidator ID="RequiredValEmail" runat="server" ControlToValidate="TextBoxEmail" />
<asp:TextBox ID="TextBoxPassword1" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator ID="RequiredFieldValidatorPassword" runat="server" ControlToValidate="TextBoxPassword1" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorPassword" runat="server" ValidationExpression=".+" ControlToValidate="TextBoxPassword1" />
<asp:TextBox ID="TextBoxPassword2" runat="server" TextMode="Password" />
<asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="TextBoxPassword2" ControlToCompare="TextBoxPassword1" />
<asp:CheckBox ID="CheckBoxLicense" runat="server" Text="I accept the licence" />
<asp:CustomValidator ID="Customvalidator1" runat="server" OnServerValidate="LicenseValidate" />
<asp:Button ID="ButtonRegister" runat="server" OnClick="ButtonRegister_Click" />
<asp:Label ID="LabelErrorMessage" runat="server" />
</form>
</body>
</html>
