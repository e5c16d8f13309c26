<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.CustomFields.Web.Controls.CustomFieldsTemplateDesigner" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
