<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.LoginControl" %>
<asp:PlaceHolder ID="PlaceHolderLogin" runat="server">
<asp:TextBox ID="TextBoxUsername" runat="server" />
<asp:TextBox ID="TextBoxPassword" runat="server" TextMode="Password" />
<asp:PlaceHolder ID="PlaceHolderPassword" runat="server"><a id="aPassw" runat="server" href="#">Forgot password?</a></asp:PlaceHolder>
<asp:Button ID="btnLogin" runat="server" OnClick="ImageButtonLogin_Click" />
<asp:Label ID="LabelError" runat="server" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderPasswordReset" runat="server" Visible="false">
<asp:HiddenField ID="hfSessionID" runat="server" />
<asp:TextBox ID="tbOldPassword" runat="server" TextMode="Password" />
<asp:TextBox ID="tbNewPassword1" runat="server" TextMode="Password" />
<asp:TextBox ID="tbNewPassword2" runat="server" TextMode="Password" />
<asp:Button ID="btnSetPassword" runat="server" Text="Set password" OnClick="btnSetPassword_Click" />
<asp:Label ID="LabelPasswordResetError" runat="server" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderLicensereminder" runat="server" Visible="false" />
