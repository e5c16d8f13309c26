<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.ErrorControl" %>
<asp:PlaceHolder ID="PlaceHolderError" runat="server" Visible="false">
<div id="divError" runat="server"><asp:Image ID="ImageWarning" runat="server" /><asp:Literal ID="LiteralError" runat="server" /></div>
<asp:Literal ID="LiteralHiddenErrors" runat="server" Visible="false" />
</asp:PlaceHolder>
