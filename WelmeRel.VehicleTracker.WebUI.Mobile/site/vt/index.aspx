<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Mobile.index" %>
<html>
<head runat="server" />
<body>
<form id="form1" runat="server">
<asp:MultiView ID="MultiViewMain" runat="server" ActiveViewIndex="0">
<asp:View ID="ViewLogin" runat="server">
<asp:TextBox ID="TextBoxUsername" runat="server" />
<asp:TextBox ID="TextBoxPassword" runat="server" TextMode="Password" />
<asp:Button ID="ButtonLogin" runat="server" OnClick="ButtonLogin_Clicked" />
<asp:Label ID="LabelError" runat="server" />
</asp:View>
<asp:View ID="ViewSelectApplication" runat="server">
<asp:RadioButtonList ID="RadioButtonListApplicationa" runat="server" />
<asp:Button ID="ButtonSelectApplication" runat="server" OnClick="ButtonSelectApplication_Clicked" />
</asp:View>
</asp:MultiView>
</form>
</body>
</html>
