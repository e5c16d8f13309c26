<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.UserAttributeColumnTextNotifierControl" %>
<asp:Label ID="LabelNotifierType" runat="server" />
<asp:TextBox ID="TextBoxHeader" runat="server" />
<asp:Literal ID="LiteralStartPreview" runat="server" />
<div id="divStartContent" runat="server">
<asp:TextBox ID="TextBoxStart" runat="server" />
<asp:DropDownList ID="DropDownListStartVariables" runat="server" />
<asp:DropDownList ID="DropDownListStartFunctions" runat="server" />
</div>
<asp:Literal ID="LiteralEndPreview" runat="server" />
<div id="divEndContent" runat="server">
<asp:TextBox ID="TextBoxEnd" runat="server" />
<asp:DropDownList ID="DropDownListEndVariables" runat="server" />
<asp:DropDownList ID="DropDownListEndFunctions" runat="server" />
</div>
