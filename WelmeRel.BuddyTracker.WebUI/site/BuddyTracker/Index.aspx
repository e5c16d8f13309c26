<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.BuddyTracker.WebUI.BuddyTracker_Index" %>
<%@ Register TagPrefix="uc" TagName="LoginControl" Src="~/WebControls/LoginControl.ascx" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<uc:LoginControl ID="LoginControl" runat="server" PostLoginURL="Home.aspx" />
<asp:Button ID="ButtonRegister" runat="server" OnClick="ButtonRegister_Click" />
</form>
</body>
</html>
