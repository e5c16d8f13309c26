<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Web.Terminal" %>
<input type="button" id="btnClose" runat="server" value="Close" />
