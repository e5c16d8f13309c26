<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.ArgumentNotifierControl" %>
<asp:Label ID="LabelNotifierType" runat="server" />
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:Literal ID="LiteralStartPreview" runat="server" />
<div id="divStartContent" runat="server">
<asp:TextBox ID="TextBoxStart" runat="server" />
<asp:DropDownList ID="DropDownListStartVariables" runat="server" />
</div>
