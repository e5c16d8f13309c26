<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.IconLibrary.Controls.IconLibraryForm" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
