<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SignUp.WebUI.FormCode" %>
<asp:Label ID="LabelErrorMessage" runat="server" />
<asp:Literal ID="LiteralSampleHtml" runat="server" Mode="Encode" />
